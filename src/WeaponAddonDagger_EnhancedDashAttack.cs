/*
 * Flips the dagger's enhancedDashAttack flag on when enabled and off when disabled; on non-dagger
 * weapons the cast gives null and nothing changes.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_EnhancedDashAttack : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.enhancedDashAttack = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.enhancedDashAttack = false;
    }
}
