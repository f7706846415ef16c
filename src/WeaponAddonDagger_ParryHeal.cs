/*
 * Sets the dagger's healParry flag while the addon is enabled and clears it on disable; a
 * non-dagger parent leaves everything unchanged.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_ParryHeal : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.healParry = true; 
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.healParry = false;
    }
}
