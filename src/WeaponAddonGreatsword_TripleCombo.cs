/*
 * Enables the greatsword's tripleCombo flag and grants a fixed +10 basic attack damage bonus,
 * which disable takes back.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_TripleCombo : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.tripleCombo = true;
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, 10);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.tripleCombo = false;
        // This literal must match the one in OnEnableAddon or the bonus won't cancel out.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -10);
    }
}
