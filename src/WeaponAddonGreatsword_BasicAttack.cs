/*
 * Doubles the greatsword's sweep timer duration and shifts owner damage toward basic attacks, +25
 * basic and -50 special by default. Disable undoes both, using the stored amount and the negated
 * stat values.
 */
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_BasicAttack : WeaponAddon
{
    public int basicAttackDamage = 25;
    public int specialAttackDamage = -50;

    /// <summary>
    /// Remembers how much time was added so disable subtracts exactly that; 0.8 becomes 1.6 and
    /// returns to 0.8.
    /// </summary>
    private float added;
    
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) {
            added = weapon.sweepTimer.time;
            weapon.sweepTimer.time += added;
        }

        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, basicAttackDamage);
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, specialAttackDamage);
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) {
            weapon.sweepTimer.time -= added;
            added = 0;
        }
        
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.BasicAttackDamageBonus, -basicAttackDamage);
        // Negating -50 yields +50, which cancels the earlier penalty.
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.SpecialAttackDamageBonus, -specialAttackDamage);
    }
}
