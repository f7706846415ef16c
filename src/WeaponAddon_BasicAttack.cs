/*
 * Adds `basicAttackDamageBonus` to the owner's BasicAttackDamageBonus stat and turns off the
 * sword-and-shield sweep while enabled. Disabling subtracts the same amount and turns the sweep
 * back on, so the field must not change between the two calls.
 */
using UnityEngine;

public class WeaponAddon_BasicAttack : WeaponAddon
{
    public int basicAttackDamageBonus = 50;
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, basicAttackDamageBonus);
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.isSweepAvailable = false;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -basicAttackDamageBonus);
        WeaponSimple_SwordAndShield sal = parent as WeaponSimple_SwordAndShield;
        if (sal != null) sal.isSweepAvailable = true;
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
