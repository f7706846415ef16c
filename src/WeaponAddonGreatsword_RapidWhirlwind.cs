/*
 * Enables the greatsword's rapidWhirlwind flag and raises the owner's SpecialAttackSpeed by
 * specialAttackSpeed; both are undone on disable.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_RapidWhirlwind : WeaponAddon
{
    public int specialAttackSpeed = 50;
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.rapidWhirlwind = true;
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, specialAttackSpeed);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.rapidWhirlwind = false;
        // Subtracts the same field value, so the field must not change while enabled or the stat
        // drifts.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackSpeed, -specialAttackSpeed);
    }
}
