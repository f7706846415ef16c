/*
 * Turns the dagger's basicAttackFinal flag on while the addon is enabled and off again when it is
 * disabled.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_BasicAttackFinal : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        // The as-cast yields null on other weapons, so only the base behaviour runs.
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.basicAttackFinal = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.basicAttackFinal = false;
    }
}
