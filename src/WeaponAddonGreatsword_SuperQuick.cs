/*
 * Combines the greatsword's superQuickSweep flag with +20 special attack damage and +50 special
 * attack speed on the owner by default, all reverted on disable.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_SuperQuick : WeaponAddon
{
    public int specialAttackDamage = 20;
    public int specialAttackSpeed = 50;
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.superQuickSweep = true;
        // The stat changes sit outside the null check, so they apply on any weapon, while the flag
        // needs a greatsword.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, specialAttackSpeed);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.superQuickSweep = false;
        // Each stat is removed with the same field value it was added with, leaving the owner's
        // totals where they were.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, -specialAttackSpeed);
    }
}
