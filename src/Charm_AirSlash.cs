/*
 * Fires bursts of ice or fire bullets from the weapon's swing point toward the aimed position.
 * Each basic-attack swing activates chargingCharm while it is available. When chargingCharm raises
 * OnFire, a coroutine spawns fireCount bullets 0.25 seconds apart. The FROSTRELICFLAME custom stat
 * switches the element, the prefab and the tooltip tags from ice to fire. OnConnected gives
 * chargingCharm the avatar, and enabling or disabling the effect toggles chargingCharm and both
 * event subscriptions together.
 */
using System.Collections;
using UnityEngine;

public class Charm_AirSlash : Charm_Basic
{
    public string damageId = "Charm_AirSlash";
    public NewWeaponFireData_Bullet fireData;
    public GameObject bulletPrefab;
    public GameObject bulletPrefab_Flame;
    public ChargingCharm chargingCharm;
    public float[] damagePercentByLevel = new float[] { 50, 80, 120, 170, 230, 300, 400 };

    /// <summary>
    /// With an avatar, DAMAGE previews the element damage times the level percent. Example: ice
    /// damage 40 at 80% gives 32. "#.#" shows 50 as "50". Without an avatar, the ice tags and the
    /// default charge time are shown.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percentString;
        if (!showAllLevel)
        {
            float percent = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level));
            percentString = percent.ToString("#.#");
        }
        else
        {
            float minPercent = damagePercentByLevel.SafeRandomAccess(0);
            float maxPercent = damagePercentByLevel.SafeRandomAccess(maxLevel);
            percentString = $"{minPercent.ToString("#.#")}→{maxPercent}";
        }

        if (avatar && !ignoreAvatarStatus)
        {
            bool isFlame = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            float damage = avatar.GetCustomStat(isFlame ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
            return new Loc.KeywordValue[] {
                new Loc.KeywordValue("ELEMENTAL", isFlame ? "<tag=Elemental_Fire>" : "<tag=Elemental_Ice>"),
                new Loc.KeywordValue("ELEMENTALDAMAGE", isFlame ? "<tag=FireDamage>" : "<tag=IceDamage>"),
                new Loc.KeywordValue("TIME", chargingCharm.GetChargeTimer().ToString("0.#")),
                new Loc.KeywordValue("ICE_DMG", percentString, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("DAMAGE", damage.ToString("#"), GetPositiveColor(virtualLevelOffset))
            };
        }
        else
        {
            return new Loc.KeywordValue[] {
                new Loc.KeywordValue("ELEMENTAL", "<tag=Elemental_Ice>"),
                new Loc.KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
                new Loc.KeywordValue("TIME", chargingCharm.defaultChargeTimer.ToString("0.#")),
                new Loc.KeywordValue("ICE_DMG", percentString, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("DAMAGE", 0.ToString("#"), GetPositiveColor(virtualLevelOffset))
            };
        }
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        chargingCharm.SetAvatar(NetworkAvatar);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        chargingCharm.EnableEffect();
        chargingCharm.OnFire += AirSlash;
        WeaponController.OnBaisAttackSwing += HandleSwing;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        chargingCharm.DisableEffect();
        chargingCharm.OnFire -= AirSlash;
        WeaponController.OnBaisAttackSwing -= HandleSwing;
    }

    /// <summary>
    /// Only the server recomputes the charge time on refresh.
    /// </summary>
    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();

        if (isServer)
            chargingCharm.UpdateChargeTime();
    }

    /// <summary>
    /// The swing id is ignored. Every swing passes a factor of 1 while the charger is available.
    /// </summary>
    void HandleSwing(int swingId)
    {
        if (chargingCharm.isAvailable)
            chargingCharm.ActivateChargingCharm(1f);
    }

    void AirSlash(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        StartCoroutine(AirSlashCoroutine(fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
    }

    /// <summary>
    /// Positions, aim and stats are read again for each bullet, so changes during a burst affect
    /// the bullets that follow.
    /// </summary>
    IEnumerator AirSlashCoroutine(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
    {
        for (int i = 0; i < fireCount; ++i)
        {
            Vector3 swingPosition = WeaponController.shoulder.swingPoint.position;
            Vector3 dir = (Vector3)WeaponController.aimedPositionClientside - NetworkAvatar.transform.position;
            bool isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            // Example: ice damage 40 at 80% gives 32. FROSTRELICDAMAGE 25 adds 8 to make 40. A
            // damageMultiplier of 1.5 gives 60, an mpBonus of 1 keeps 60, and an mpDamage_MaxMP of
            // 5 gives 65.
            float damage = NetworkAvatar.GetCustomStat(isFlame ? ECustomStat.FireDamage : ECustomStat.IceDamage) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f);
            damage += damage * NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100f;
            damage *= damageMultiplier;
            damage *= mpBonus;
            damage += mpDamage_MaxMP;
            var prefab = isFlame ? bulletPrefab_Flame : bulletPrefab;
            var bullet = Bullet.Pool.Spawn(prefab, swingPosition, true, EDamageFromType.None, damageId, damage, 25, 2f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), WeaponController.shoulder.Position.y, (Vector2)swingPosition, (Vector2)(swingPosition + dir), null, null, 0f, isFlame ? EDamageElementalType.Fire : EDamageElementalType.Ice, false);
            // Tags each bullet with the fixed swing id "FROSTRELIC".
            bullet.swingId = "FROSTRELIC";

            yield return new WaitForSeconds(0.25f);
        }
    }
}
