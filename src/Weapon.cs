/*
 * Drives an aimable weapon's attack state. Aim stores the target point and turns the weapon body
 * toward it. StartAttack and StopAttack toggle IsAttacking, which Update reads each frame.
 * Continuous-trigger weapons fire whenever the interval timer reports true while attacking.
 * Pull-and-release weapons instead play a pull sound on start and raise completePullingTrigger
 * when OnCompletePulling arrives during an attack. Hits reported through OnAttackViaBullet are
 * forwarded to both target callbacks.
 */
using System;
using Mirror;
using UnityEngine;
using FMODUnity;

public class Weapon : MonoBehaviour, IAimable
{
    public enum EAttackType
    {
        ContinousTrigger,
        PullAndRelease
    }

    public EAttackType attackType;
    public StudioEventEmitter pullSoundEvent;
    public StudioEventEmitter fireSoundEvent;

    /// <summary>
    /// Stays -1 until SetWeaponIdx assigns an index.
    /// </summary>
    public int CurrentIdx { get; private set; } = -1;
    public DamageApplicable owner;
    public CombatBehaviour ownerAsCombatBehaviour;

    public Transform aimTransform;
    public Transform weaponBody;
    public Transform bulletFirePosition;
    public GameObject bulletPrefab;
    public GameObject fireFxPrefab;

    public System.Action<UnitAvatar> OnAttackTarget { get; set; }
    public System.Action<Weapon, Bullet> OnFireBullet { get; set; }
    public System.Action<Weapon, UnitAvatar> OnAttackTargetViaWeapon { get; set; }

    [Header("능력치")]
    public bool applyCustomDamage = false;
    public int customDamage = 0;
    public Timer attackInetervalTimer = new(1.0f);
    [Header("Pull And Release Min Timer")]
    public Timer minPullTimer = new(0.3f);
    public Trigger completePullingTrigger = new();

    private Vector2 aimingPosition = new();
    public bool IsAttacking { get; private set; } = false;

    public float aimError = 1.0f;

    [Header("공격 시 반동")]
    public bool reboundOnFire = true;

    [Header("Camera shake on fire")]
    public EShakeCameraType shakeCameraType = EShakeCameraType.Impact;
    public Vector2 shakeVelocity = Vector2.one * 0.2f;
    public float shakeTime = 0.2f;

    [Header("Skill Animation Trigger")]
    public Trigger castSkillAnimationTrigger = new();
    public Trigger fireSkillAnimationTrigger = new();

    void Start()
    {
        // Falls back to this object's own transform, so Aim has an origin even when none was
        // assigned.
        if (!aimTransform)
            aimTransform = transform;
    }

    void Update()
    {
        if (IsAttacking)
        {
            // The timer advances by the frame's delta only while attacking in this mode, so idle
            // time does not count toward the next shot. Pull-and-release weapons take no action
            // here.
            if (attackType == EAttackType.ContinousTrigger)
            {
                if (attackInetervalTimer.Update(Time.deltaTime))
                    FireBullet();
            }
        }
    }

    public void SetOwner(DamageApplicable creature)
    {
        owner = creature;

        if (creature)
            ownerAsCombatBehaviour = creature.GetComponent<CombatBehaviour>();
    }

    public void Aim(Vector2 position)
    {
        aimingPosition = position;

        // The angle from the aim origin to the target is applied as a Z-only rotation, turning the
        // body within the 2D plane.
        float angle = BratavexUtility.GetAngle(position, aimTransform.position);
        weaponBody.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
    }

    public void SetWeaponIdx(int idx)
    {
        CurrentIdx = idx;
    }


    public void StartAttack()
    {
        // This guard makes repeated StartAttack calls play the pull sound only once per attack.
        if (!IsAttacking)
        {
            if (attackType == EAttackType.PullAndRelease)
            {
                if (pullSoundEvent)
                    pullSoundEvent.Play();
            }

            IsAttacking = true;
        }
    }

    public void StopAttack()
    {
        IsAttacking = false;
    }

    public void CancelAttack()
    {
        // Unlike StopAttack, this also clears a completed-pull signal, so a cancelled pull leaves
        // none behind.
        completePullingTrigger.SetValue(false);
        IsAttacking = false;
    }

    public void OnCompletePulling()
    {
        // Ignored when no attack is in progress, for example when the pull finishes after
        // StopAttack or CancelAttack.
        if (IsAttacking)
        {
            completePullingTrigger.SetValue(true);
        }
    }

    public void FireBullet()
    {
    }


    public void CastReadyAnimation()
    {
        castSkillAnimationTrigger.SetValue(true);
    }

    public void FireAnimation()
    {
        fireSkillAnimationTrigger.SetValue(true);
    }

    void OnAttackViaBullet(Bullet bullet, UnitAvatar damageApplicable)
    {
        // Both listeners receive the struck unit; the bullet itself is not passed on.
        OnAttackTarget?.Invoke(damageApplicable);
        OnAttackTargetViaWeapon?.Invoke(this, damageApplicable);
    }
}
