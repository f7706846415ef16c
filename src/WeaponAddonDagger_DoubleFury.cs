/*
 * Sets the dagger's doubleFury flag while enabled and clears it on disable; other weapon types are
 * ignored.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_DoubleFury : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.doubleFury = true;
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        // Same null guard as on enable, so enable and disable stay paired on any weapon type.
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.doubleFury = false;
    }
}
