using Mirror;
using UnityEngine;

/// <summary>
/// Adds `specialAttackDamage` to the owner's SpecialAttackDamageBonus stat and turns on the guard
/// sweep while enabled. Disabling reverses both, so the field must not change between the two
/// calls.
/// </summary>
public class WeaponAddon_SweepDamage : WeaponAddon
{
    public int specialAttackDamage = 50;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal) sal.guardSweep = true;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal) sal.guardSweep = false;
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
