using Mirror;
using UnityEngine;

/// <summary>
/// Turns on shield throwing for a sword-and-shield parent while enabled and off when disabled;
/// other parents are unaffected.
/// </summary>
public class WeaponAddon_ShieldThrowing : WeaponAddon
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.shieldThrowing = true;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.shieldThrowing = false;
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
