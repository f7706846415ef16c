/*
 * A caster minion attacks through an animation. Attack locks movement and sends the animation
 * trigger to clients. FireAnimation creates projectiles from its weapon data at a jittered aim
 * point and records each one. EndAttackAnimation, which also runs when the unit is hit, unlocks
 * movement, and on death the server removes every projectile that was recorded.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Unit_CapybaraFanatic : UnitAvatar
{
    public NewWeaponFireData fireData;
    private Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Holds every projectile created by FireAnimation; only Die clears it.
    /// </summary>
    private List<ProjectileBase> projectileList = new List<ProjectileBase>();

    /// <summary>
    /// Guards Attack and EndAttackAnimation so that each changes movement only once per attack.
    /// </summary>
    public bool IsAttacking
    {
        get;
        private set;
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> resultList = base.SetAnimationTransition();

        resultList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(()=>
        {
            return IsAvailableMoveByInput;

        }), false));

        resultList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;

        }), false));

        resultList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
        resultList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));

        resultList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;

        }), true));

        return resultList;
    }

    /// <summary>
    /// Being hit interrupts the attack, so movement is restored even if the clip's end event never
    /// arrives.
    /// </summary>
    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);
        EndAttackAnimation();
    }

    public void Attack()
    {
        if (!IsAttacking)
        {
            IsAttacking = true;
            CanMove = false;
            RpcAttackAnimation();
        }
    }
    
    [ClientRpc]
    public void RpcAttackAnimation()
    {
        attackAnimationTrigger.SetValue(true);
    }

    public void EndAttackAnimation()
    {
        if (IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
        }
    }

    public void FireAnimation()
    {
        // Scatters the aim by up to 1 unit around AimedPosition; the same point is passed twice to
        // CreateAttack.
        Vector2 targetPosition = AimedPosition + UnityEngine.Random.insideUnitCircle * 1;
        fireData.CreateAttack(EDamageFromType.DirectAttack,
                              RequestStandardDamage(),
                              "BasicAttack",
                              false,
                              this,
                              targetPosition,
                              targetPosition,
                              TopdownActor.size.y * 0.5f,
                              (idx, projectile) =>
                              {
                                  // The callback receives each created projectile so that Die can
                                  // remove it later.
                                  projectileList.Add(projectile);
                              });
    }

    /// <summary>
    /// Spawns the Curse casting circle just above the unit and parents it so that it follows the
    /// unit. When the circle uses the magic-circle animation, it also sets EndRequest on it.
    /// </summary>
    public void CreateCastCircle()
    {
        var obj = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0f, 0.001f));
        
        obj.SetParent(transform);
        obj.SetBodyYPos(TopdownActor.CenterYPos);

        if (obj.overrideAnimationTransition)
        {
            (obj.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
        }
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        // base.Die runs on every instance, but projectile removal happens only on the server.
        if (isServer == false)
            return;

        if (projectileList.Count > 0)
        {
            foreach (var projectile in projectileList)
            {
                // A destroyed Unity object compares equal to null, so projectiles that are already
                // gone are skipped.
                if (projectile != null)
                {
                    // Bullets are removed through DestroySelf(true); any other projectile type is
                    // despawned.
                    if (projectile is Bullet bullet)
                    {
                        bullet.DestroySelf(true);
                    }
                    else
                    {
                        // Misile
                        projectile.Despawn();
                    }
                }
            }
        }

        projectileList.Clear();
    }
}
