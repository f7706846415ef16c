/*
 * Switches the katana's quick draw on while enabled and off when disabled; if the parent is not a
 * `WeaponSimple_Katana`, both steps do nothing.
 */
using Mirror;
using UnityEngine;

public class WeaponAddonKatana_QuickDraw : WeaponAddonCommon_Status
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        WeaponSimple_Katana katana = parent as WeaponSimple_Katana;
        if (katana != null) katana.useQuickDraw = true;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        WeaponSimple_Katana katana = parent as WeaponSimple_Katana;
        if (katana != null) katana.useQuickDraw = false;
    }


    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
