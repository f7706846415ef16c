/*
 * Counts damage the avatar deals with basic and dash attacks. Each time the running total reaches
 * the level's threshold, it resets the total and adds clouds to the enabled dark-cloud combo
 * effect. Every change to the synced total also rewrites the charm's HUD counter as
 * "current/threshold", and crossing the threshold flashes it. Handlers are attached to the weapon
 * controller on enable and removed on disable, so damage is counted only while the effect is
 * active.
 */
using Mirror;
using UnityEngine;

public class Charm_BasicLightning : Charm_Basic
{
    /// <summary>
    /// Damage needed for one cloud grant, read per level with clamped access, so levels past the
    /// end reuse the last entry.
    /// </summary>
    public int[] damageCutByLevel = new int[2] { 200, 100 };

    public int[] cloudByLevel = new int[2] { 200, 100 };

    /// <summary>
    /// Running damage total, synced so the HUD progress text matches everywhere.
    /// </summary>
    [SyncVar]
    public float damage;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // With showAllLevel the text spans the first entry to the entry at maxLevel, clamped into
        // range, for example "200→100".
        string value = ((!showAllLevel) ? damageCutByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() : (damageCutByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + damageCutByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)));
        string value2 = ((!showAllLevel) ? cloudByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() : (cloudByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + cloudByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)));
        return new Loc.KeywordValue[2]
        {
            new Loc.KeywordValue("DAMAGE", value, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("CLOUD", value2, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if ((bool)WeaponController)
        {
            WeaponController.OnBasicAttack += HandleBasicAttack;
            WeaponController.OnDashAttack += HandleDashAttack;
        }
        // Shows any carried-over total against the current threshold as soon as the effect turns
        // on.
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if ((bool)WeaponController)
        {
            WeaponController.OnBasicAttack -= HandleBasicAttack;
            WeaponController.OnDashAttack -= HandleDashAttack;
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // The threshold depends on level, so the HUD is rewritten on a level change even though
        // the total is unchanged.
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    private void HandleBasicAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        // Only hits whose attacker is a UnitAvatar are counted.
        if (!(arg1 is UnitAvatar))
        {
            return;
        }
        damage = damage + arg2.damage;
        // The total resets to zero instead of keeping the excess: at threshold 200, a total of 150
        // plus an 80-damage hit reaches 230, grants once and leaves 0, so the extra 30 is dropped.
        if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
        {
            damage = 0f;
            if ((bool)NetworkAvatar && (bool)NetworkAvatar.Inventory)
            {
                // Clouds are added only when the combo is found, enabled and of the dark-cloud
                // type; the HUD flash happens either way.
                ComboEffectBase comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
                if (comboEffectBase != null && comboEffectBase.isEnabled && comboEffectBase is ComboEffect_DarkCloud comboEffect_DarkCloud)
                {
                    comboEffect_DarkCloud.AddCloud(cloudByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
                }
                NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
            }
        }
        // Runs on every counted hit, whether or not the threshold was crossed.
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }

    /// <summary>
    /// Same counting as HandleBasicAttack, for dash attacks, with its own cloud amount.
    /// </summary>
    private void HandleDashAttack(CombatBehaviour arg1, DamageInstance arg2, ProjectileBase arg3)
    {
        if (!(arg1 is UnitAvatar))
        {
            return;
        }
        damage = damage + arg2.damage;
        if (damage >= damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
        {
            damage = 0f;
            if ((bool)NetworkAvatar && (bool)NetworkAvatar.Inventory)
            {
                ComboEffectBase comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
                if (comboEffectBase != null && comboEffectBase.isEnabled && comboEffectBase is ComboEffect_DarkCloud comboEffect_DarkCloud)
                {
                    comboEffect_DarkCloud.AddCloud(1);
                }
                NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
            }
        }
        NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{(int)damage}/{damageCutByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp)}");
    }
}
