/*
 * While enabled, swaps the parent weapon's action named changeWeaponActionName for one tied to
 * this addon and newActionParameter, and resets it on disable. The base stat entries are applied
 * first.
 */
using UnityEngine;

public class WeaponAddonCommon_ChangeWeaponAction : WeaponAddonCommon_StatusUnsafe
{
    public string changeWeaponActionName = "FURY";
    public string newActionParameter = "MP=ALL,TEST=123";
    public NewWeaponFireData fireData;
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.ChangeWeaponActionFromServer(changeWeaponActionName, this, newActionParameter);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.ResetWeaponActionFromServer(changeWeaponActionName);
    }

    public override NewWeaponFireData GetFireData(int param)
    {
        // Returns the same fire data whatever param is given.
        return fireData;
    }
}
