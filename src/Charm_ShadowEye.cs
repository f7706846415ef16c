/*
 * Critical or execution hits fill a synced gauge by 0.07, at most once every 0.15 seconds. When
 * the gauge reaches 1 it arms, and the next incoming damage is fully evaded and answered by a
 * counterattack at the attacker's position, scaled from the avatar's evasion. Landing that counter
 * disarms the charm. On clients, the eye sprite follows the avatar, fades in as the gauge fills,
 * turns opaque while armed, and its animator switches between IDLE and ACTIVE on isStacked.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Charm_ShadowEye : Charm_StatusInstance
{
    public float[] damagePercentByLevel = new float[] { 100, 150, 200 };
    public string damageId = "Charm_ShadowEye";
    [Header("Stacked")]
    [SyncVar]
    public float stacked = 0f;
    [SyncVar]
    public bool isStacked = false;
    /// <summary>
    /// A local throttle, decremented every update; once it goes non-positive the next critical may
    /// stack.
    /// </summary>
    float stackCooldownTimer = 0f;

    public Animator2D_Basic shadowEyeAnimator;
    public NewWeaponFireData shadowEyeAttack;

    private void Start()
    {
        // The animator state tracks isStacked alone, so arming and disarming drive the ACTIVE and
        // IDLE switch.
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "ACTIVE", new FSMTransitionCriteria(() => isStacked)),
            new FSMTransitionMetadata("ACTIVE", "IDLE", new FSMTransitionCriteria(() => !isStacked)),
        };
        shadowEyeAnimator.SetTransition(list);
    }


    protected override void OnUpdate()
    {
        base.OnUpdate();
        stackCooldownTimer -= Time.deltaTime;
    }
    protected override void Update_Client()
    {
        base.Update_Client();
        if (NetworkAvatar)
        {
            if (isStacked)
                shadowEyeAnimator.SetColor(new Color(1, 1, 1));
            else
                shadowEyeAnimator.SetColor(new Color(1, 1, 1, stacked * 0.5f));

            shadowEyeAnimator.transform.position = NetworkAvatar.transform.position;
        }
        else
        {
            // With no avatar, the sprite is parked far off-screen.
            shadowEyeAnimator.transform.position = new Vector3(-1000, -1000);
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueText;
        if (!showAllLevel)
        {
            // "#.#" prints 150 as "150" and 12.5 as "12.5".
            valueText = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
        }
        else
        {
            valueText = damagePercentByLevel.SafeRandomAccess(0).ToString("#.#") + "→" +
                        damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new Loc.KeywordValue[] {
                new Loc.KeywordValue("STAT", valueText, GetPositiveColor(virtualLevelOffset)),
            };
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // These subscriptions are paired with the removals in OnDisabledEffect.
        NetworkAvatar.OnAttackUnit += StackCritical;
        NetworkAvatar.OnCalculateDamage += CalculateIncomingDamage;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnAttackUnit -= StackCritical;
        NetworkAvatar.OnCalculateDamage -= CalculateIncomingDamage;
    }

    void CalculateIncomingDamage(DamageInstance instance)
    {
        if (isStacked)
        {
            // Only an armed charm evades; with no origin, the hit is still evaded and the charm
            // disarms, but no counter is made.
            instance.absoluteEvasionPercent += 100;

            if (instance.origin)
            {
                CreateBullet(instance.origin.transform.position);
            }

            isStacked = false;
        }
    }
    void CreateBullet(Vector3 position)
    {
        // Example: EVASION 200 at 150% gives 200 / 100 × 150 / 100 = 3.
        float damage = NetworkAvatar.GetCustomStatUnsafe("EVASION") / 100f * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;

        shadowEyeAttack.CreateAttack(EDamageFromType.None, damage, damageId, true, NetworkAvatar, position, position, 0.25f);

        // The attack is created here, while the swing effect is replayed on clients through the
        // RPC.
        RpcCreateBullet(position);
    }
    [ClientRpc]
    void RpcCreateBullet(Vector3 position)
    {
        if (NetworkAvatar)
        {
            bool localOwned = false;
            int indexer = -1;

            // The list is searched for an entry that is this avatar or its leader; if one is
            // found, the flip is set, with indexer 1 when this client owns it and 0 otherwise, and
            // -1 stays when there is no match.
            foreach (var iter in PlayerSpawner.MultiplayerList)
            {
                if (iter)
                {
                    if (NetworkAvatar.gameObject == iter.gameObject || (NetworkAvatar.NetworkLeader && NetworkAvatar.NetworkLeader.gameObject == iter.gameObject))
                    {
                        localOwned = true;
                        indexer = iter.isOwned ? 1 : 0;
                        break;
                    }
                }
            }

            bool filp = false;
            if (localOwned)
                filp = true;
            else
                filp = false;

            shadowEyeAttack.CreateSwingFx(filp, NetworkAvatar.transform, position, new Vector3(0, 0, 0), 1, indexer, 0.25f);
        }
    }


    void StackCritical(UnitAvatar avatar, DamageInstance instance)
    {
        if (instance.IsCriticalOrExecutionAttack && !isStacked && WeaponController && WeaponController.currentWeapon)
        {
            // The throttle makes rapid multi-hit criticals count only once every 0.15 seconds.
            if (stackCooldownTimer > 0f)
                return;
            stackCooldownTimer = 0.15f;
            stacked = stacked + 0.07f;

            if (stacked >= 1)
            {
                stacked = 0;
                isStacked = true;
            }
        }
    }
}
