/*
 * Starts the katana sheathed with attack move set 1 while enabled, and returns it to move set 0
 * and unsheathed on disable.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonKatana_DefaultSheath : WeaponAddonCommon_StatusUnsafe 
{
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Katana;
        if (weapon != null){
            weapon.attackMoveSet = 1;
            // The Network-prefixed setter goes through Mirror's SyncVar handling, so clients see
            // the sheath state.
            weapon.NetworkisBladeSheathed = true;
        }
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Katana;
        if (weapon != null){
            weapon.attackMoveSet = 0;
            weapon.NetworkisBladeSheathed = false;
        }
    }
}
