/*
 * Switches the greatsword's doubleWhirlwind flag on while the addon is enabled and off on disable;
 * a parent that isn't a WeaponSimple_GreatSword is left alone.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_DoubleWhirlwind : WeaponAddon
{
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.doubleWhirlwind = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.doubleWhirlwind = false;
    }
}
