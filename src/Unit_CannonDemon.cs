/*
 * A cannon unit lobs a shell at a random point near its target and damages everything inside an
 * ellipse where the shell lands. The server accepts FireBullet only while idle and tells clients
 * to play the attack animation. The animation's FireAnimation event lets the server choose the
 * impact point and broadcast it; each client then shows a warning ellipse, plays the fire sound
 * and spawns the falling projectile, linked back to this unit. Explode applies damage on the
 * server and shows effects on clients, and EndAttackAnimation returns the state to Idle.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Unit_CannonDemon : UnitAvatar
{
    public enum EState
    {
        Idle,
        Attack,
    }

    [Header("Animation")]
    [SyncVar]
    public EState state = EState.Idle;

    [Header("Attack")]
    public GameObject bulletPrefab;

    public GameObject upProjectilePrefab;
    public GameObject downProjectilePrefab;
    public GameObject attackFxPrefab;

    public Transform bulletFirePosition;

    private UnitAvatar target;

    private Trigger fireBulletAnimationTrigger = new Trigger();

    private List<CombatBehaviour> sharedTargets = new List<CombatBehaviour>();

    public EventReference fireSoundEvent;
    
    [Header("Explosion")]
    public GameObject explosionFxPrefab;
    public EventReference explosionSoundEvent;
    /// <summary>
    /// Half-width of the damage ellipse; its half-height is half of this value.
    /// </summary>
    public float explosionRadius = 1.5f;

    /// <summary>
    /// Reused buffer for the spatial query in Explode, holding 10 entries.
    /// </summary>
    private TopdownRigidbody[] results = new TopdownRigidbody[10];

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

        resultList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered), false));
        resultList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered), false));

        resultList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;

        }), true));

        return resultList;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        state = EState.Idle;
        sharedTargets.Clear();
    }

    /// <summary>
    /// Runs only while Idle, so overlapping requests are dropped until EndAttackAnimation or
    /// CancelCurrentAction resets the state.
    /// </summary>
    [Server]
    public void FireBullet(UnitAvatar target)
    {
        if (state != EState.Idle)
        {
            return;
        }

        this.target = target;
        state = EState.Attack;
        sharedTargets.Clear();

        RpcFireBullet();
    }

    [ClientRpc]
    public void RpcFireBullet()
    {
        fireBulletAnimationTrigger.SetValue(true);
        steeringSpeed = 0f;
    }

    /// <summary>
    /// Animation event: clients show the muzzle flash and a rising shell with a random offset of up
    /// to 0.27, while the server picks the landing point.
    /// </summary>
    public void FireAnimation()
    {
        if (isClient)
        {
            SpriteFx.Pool.Spawn(attackFxPrefab, bulletFirePosition.position, null);
            GameObject.Instantiate(upProjectilePrefab, (Vector2)bulletFirePosition.position + (UnityEngine.Random.insideUnitCircle * 0.27f), Quaternion.identity);
        }

        if (isServer)
        {
            // Falls back to the looking position when there is no target; either way, the point is
            // scattered by up to 4 units.
            Vector3 targetPosition = (Vector3)CurrentLookingPosition + UnityEngine.Random.insideUnitSphere * 4f;
            
            if (target != null)
            {
                targetPosition = target.transform.position + UnityEngine.Random.insideUnitSphere * 4f;
            }

            RpcFireBullet(targetPosition);
        }
    }
    
    public void EndAttackAnimation()
    {
        if (isServer)
        {
            state = EState.Idle;
        }
    }
    
    /// <summary>
    /// Sending the chosen point keeps every client's warning and falling shell at the same spot.
    /// </summary>
    [ClientRpc]
    private void RpcFireBullet(Vector3 targetPosition)
    {
        StartCoroutine(FireBulletCoroutineOnClient(targetPosition));
    }

    private IEnumerator FireBulletCoroutineOnClient(Vector3 targetPosition)
    {
        Vector3 position = bulletFirePosition.position;
        AOEWarningFactory.CreateAoe_Ellipse(bulletFirePosition.position, targetPosition, AOEWarningFactory.HostileWarningColor, 1.5f, 1f);
        
        if (!fireSoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(fireSoundEvent, position);
        }

        // Leaves a 0.1 s gap after the warning before the falling projectile appears.
        yield return new WaitForSeconds(0.1f);

        GameObject effectPrefab = GameObject.Instantiate(downProjectilePrefab, targetPosition, Quaternion.identity);

        // Links the projectile to this unit; the link is skipped if the prefab has no
        // CannonDemonProjectile.
        if (effectPrefab.TryGetComponent<CannonDemonProjectile>(out var projectile))
        {
            projectile.cannonDemon = this;
        }
    }

    public void Explode(Vector3 position)
    {
        if (isServer)
        {
            // The box is 2r wide and 2r tall, enclosing the ellipse; the exact test below rejects
            // bodies in the box's corners.
            int count = TopdownSpatialHash.BoxCastNonAlloc(position, new Vector2(explosionRadius * 2f, explosionRadius * 2f), results);

            for (int i = 0; i < count; i++)
            {
                if (results[i] && results[i].TryGetComponent<CombatBehaviour>(out var target))
                {
                    Vector3 targetPosition = target.transform.position;
                    // Normalised ellipse test with half-axes r and r/2. With r = 1.5: dx 1, dy 0.5
                    // gives 0.444 + 0.444 = 0.889, a hit; dx 0, dy 1 gives 1.78, a miss even
                    // though the body is inside the box.
                    float distance = Mathf.Pow((targetPosition.x - position.x) / explosionRadius, 2f) + Mathf.Pow((targetPosition.y - position.y) / (explosionRadius * 0.5f), 2f);

                    if (distance <= 1f)
                    {
                        // Direction from the blast centre to the target, passed into the damage
                        // instance.
                        Vector3 direction = targetPosition - position;
                        target.ApplyDamage(DamageInstance.GetDamage(this, "BasicAttack", position, GetHostileFactionLayers(EDamageFromType.DirectAttack), RequestStandardDamage(), EDamageType.Projectile, EDamageFromType.DirectAttack, direction, 25, 0.5f));
                    }
                }
            }
        }

        if (isClient)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0f, 0.1f), 0.15f, 1f);
            SpriteFx.Pool.Spawn(explosionFxPrefab, position, null);
            if (!explosionSoundEvent.IsNull)
            {
                RuntimeManager.PlayOneShot(explosionSoundEvent, position);
            }
        }
    }
}
