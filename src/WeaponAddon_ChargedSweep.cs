/*
 * While enabled, turns on the sword-and-shield charged sweep and adds `specialAttackDamage` to the
 * owner's SpecialAttackDamageBonus stat. Disabling reverses both; the subtraction uses the current
 * field value, so it must match what was added.
 */
using Mirror;
using UnityEngine;

public class WeaponAddon_ChargedSweep : WeaponAddon
{
    public int specialAttackDamage = 30;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.chargedSweep = true;
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.chargedSweep = false;
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
