/*
 * Runs a ranged cultist attack in stages. The server's Attack picks three spread angles, stops
 * movement and sends the angles to every peer, where the attack animation starts and one warning
 * line is drawn per angle. FireAnimation then fires one projectile per stored angle on the server,
 * and EndAttackAnimation restores movement. Fired projectiles are kept in projectileList so Die
 * can remove them, and taking a hit ends the attack early.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_RabbitFanatic : UnitAvatar
{
    /// <summary>
    /// Stays true from Attack until EndAttackAnimation, which blocks overlapping attacks.
    /// </summary>
    public bool IsAttacking { get; private set; }
    public float aimErrorRadius = 0.6f;
    public float bulletSpreadAngle = 20f;
    public NewWeaponFireData fireData;
    public Transform firePoint;

    Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Each peer sets this through RpcAttackAnimation, and FireAnimation reads it.
    /// </summary>
    float[] bulletAngles;
    /// <summary>
    /// Filled by the addProjectileList callback given to CreateAttack.
    /// </summary>
    List<ProjectileBase> projectileList = new List<ProjectileBase>();

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> dataList = base.SetAnimationTransition();

        dataList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        dataList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));

        dataList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
        dataList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
        dataList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        return dataList;
    }

    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);

        // A hit cancels any attack in progress and gives movement back.
        EndAttackAnimation();
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        // Only the server removes projectiles, while clients run only the base death.
        if(!isServer)
        {
            return;
        }

        if(projectileList.Count > 0)
        {
            foreach(var proj in projectileList)
            {
                // Null entries for objects already destroyed are skipped; bullets are removed
                // through DestroySelf(true) and all other projectiles through Despawn.
                if(proj != null)
                {
                    if(proj is Bullet bullet)
                    {
                        bullet.DestroySelf(true);
                    }
                    else
                    {
                        proj.Despawn();
                    }
                }
            }
        }
        // Clearing the list keeps no stale references after death.
        projectileList.Clear();
    }

    [Server]
    public void Attack()
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_RabbitFanatic::Attack()' called when server was not active");
            return;
        }

        if(IsAttacking)
        {
            return;
        }
        IsAttacking = true;

        CanMove = false;

        // With a baseAngle of 40, the shots fall in 10 to 70, 130 to 190 and 250 to 310 degrees,
        // so they stay about a third of a circle apart with some jitter.
        float baseAngle = Random.Range(0f, 120f);
        float[] bulletAngles = new float[]
        {
            Random.Range(-30f, 30f) + baseAngle,
            Random.Range(90f, 150f) + baseAngle,
            Random.Range(210f, 270f) + baseAngle
        };

        // The angles reach the bulletAngles field only through this RPC.
        RpcAttackAnimation(bulletAngles);

        attackPhase = EMonsterAttackPhase.Ready;
    }

    [ClientRpc]
    public void RpcAttackAnimation(float[] angles)
    {
        attackAnimationTrigger.SetValue(true);

        bulletAngles = angles;
        if(bulletAngles != null)
        {
            for(int i = 0;i < bulletAngles.Length;++i)
            {
                AOEWarningFactory.CreateAoe_RangeAttackLine(firePoint.position, firePoint.position + BratavexUtility.GetVector3FromAngle(bulletAngles[i]) * 3f, AOEWarningFactory.HostileWarningColor, 0.5f);
            }
        }
    }

    public void EndAttackAnimation()
    {
        if(IsAttacking)
        {
            IsAttacking = false;
            CanMove = true;
            attackPhase = EMonsterAttackPhase.None;
        }
    }

    public void FireAnimation()
    {
        if(isServer && fireData != null)
        {
            // Aims at the looking position moved by up to aimErrorRadius; for a point 5 units
            // away, every shot targets a point about 5 units out along its own angle.
            Vector3 fireDir = (Vector3)(CurrentLookingPosition + UnityEngine.Random.insideUnitCircle * aimErrorRadius) - firePoint.position;
            float distance = fireDir.magnitude;

            for(int i = 0;i < bulletAngles.Length;++i)
            {
                fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this,
                        firePoint.position, (Vector2)(firePoint.position + BratavexUtility.GetVector3FromAngle(bulletAngles[i]) * distance),
                        TopdownActor.size.y * 0.5f, addProjectileList);
            }
        }

        // Set on every peer, whether or not any shots were fired.
        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }

    public void CreateCastCircle()
    {
        SpriteFx spriteFx = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0, 0.001f));
        // Parenting keeps the casting circle on the unit as it moves.
        spriteFx.SetParent(transform);
        spriteFx.SetBodyYPos(TopdownActor.CenterYPos);
        if(spriteFx.overrideAnimationTransition)
        {
            (spriteFx.overrideAnimationTransition as SpriteFxAnimation_MagicCircle).EndRequest = true;
        }
    }

    void addProjectileList(int i, ProjectileBase p) => projectileList.Add(p);
}
