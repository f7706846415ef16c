/*
 * Sets the greatsword's outsideBonus flag while the addon is enabled and clears it on disable; the
 * as-cast makes other weapon types ignore it.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_OutsideBonus : WeaponAddon
{
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.outsideBonus = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.outsideBonus = false;
    }
}
