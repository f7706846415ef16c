/*
 * Only forwards enable and disable to the WeaponAddon base; it changes no weapon state of its own.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_NewBasicAttack : WeaponAddon
{
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
    }
}
