/*
 * Replaces the katana's sheath action with Deflecting while enabled, on top of the
 * WeaponAddonCommon_AdditionalElementalDamage base behaviour.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonKatana_Deflecting : WeaponAddonCommon_AdditionalElementalDamage
{
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Katana;
        if (weapon != null) {
            weapon.sheathActionType = WeaponSimple_Katana.ESheathActionType.Deflecting;
        }
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Katana;
        if (weapon != null) {
            // Disable always restores Sheath, not whatever value was set before enable.
            weapon.sheathActionType = WeaponSimple_Katana.ESheathActionType.Sheath;
        }
    }
}
