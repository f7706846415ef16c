using UnityEngine;

/// <summary>
/// While enabled, decrements the parent's `isDashAttackAvailable` and switches the weapon form to
/// "Rapier". Disabling increments the value and resets the form to an empty name, so the two calls
/// must pair.
/// </summary>
public class WeaponAddon_Rapier : WeaponAddonCommon_Status
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.isDashAttackAvailable--;
        parent.ChangeWeaponFormOnServer("Rapier");
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.isDashAttackAvailable++;
        parent.ChangeWeaponFormOnServer("");
    }


    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
