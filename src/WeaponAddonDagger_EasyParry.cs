/*
 * Enables the dagger's easyParry flag on enable and clears it on disable, on top of whatever
 * WeaponAddonCommon_StatusUnsafe does in its own hooks.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_EasyParry : WeaponAddonCommon_StatusUnsafe
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.easyParry = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.easyParry = false;
    }
}
