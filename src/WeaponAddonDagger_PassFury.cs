/*
 * Enables the dagger's passFury flag and adds specialAttackDamage to passFuryDamageBonus, removing
 * exactly that amount on disable.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_PassFury : WeaponAddon
{
    public int specialAttackDamage = 20;
    
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) {
            weapon.passFury = true;
            // Added rather than assigned so other contributions to passFuryDamageBonus survive;
            // keep specialAttackDamage unchanged while enabled so the subtraction matches.
            weapon.passFuryDamageBonus += specialAttackDamage;
        } 
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) {
            weapon.passFury = false;
            weapon.passFuryDamageBonus -= specialAttackDamage;
        } 
    }
}
