/*
 * Switches the dagger's critFury flag on when the addon is enabled and clears it when disabled.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_CritFury : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        // On a weapon that isn't a dagger the cast fails and the flag is left untouched.
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.critFury = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.critFury = false;
    }
}
