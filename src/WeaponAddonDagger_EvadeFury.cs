/*
 * Sets the dagger's evadeFury flag while the addon is enabled, after the
 * WeaponAddonCommon_StatusUnsafe base hook has run, and clears it on disable.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_EvadeFury : WeaponAddonCommon_StatusUnsafe
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.evadeFury = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.evadeFury = false;
    }
}
