/*
 * Sets the greatsword's longCharge flag while the addon is enabled and clears it on disable; the
 * as-cast makes other weapon types ignore it.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_LongCharge : WeaponAddon
{
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.longCharge = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.longCharge = false;
    }
}
