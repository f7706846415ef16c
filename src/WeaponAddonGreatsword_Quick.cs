/*
 * Turns on the greatsword's quickSweep flag and adds a 30 special attack damage bonus to the
 * owner, removing both on disable.
 */
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_Quick : WeaponAddon
{
    public int specialAttackDamage = 30;
    
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.quickSweep = true;
        
        // The stat is applied even when the cast fails, so enable and disable stay balanced on any
        // weapon.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) weapon.quickSweep = false;
        
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
    }
}
