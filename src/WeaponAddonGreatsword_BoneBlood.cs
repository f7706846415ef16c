/*
 * Keeps the greatsword permanently transformed and turns transformed basic attacks into a
 * health-for-damage trade. Each melee basic attack gets extra damage percent scaled by the owner's
 * max HP and costs a fixed amount of current HP. Every serverside transform change also applies
 * the craving buff.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_BoneBlood : WeaponAddon
{
    [Header("Bone Blood")] 
    public int maxHpPerDamageAmount = 10;
    public int maxHpPerDamagePercent = 2;

    public float hpCost = 10f;
    public int cravingBuffAmount = 8;
    
    public CharacterBuff cravingbuffPrefab;
    
    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) {
            weapon.SetAlwaysTransformed(true);
            weapon.OnTransformChangedServerside += OnTransformChangedServerside;
        }

        parent.onBasicAttackCreated += OnBasicAttackCreated;
        
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_GreatSword;
        if (weapon != null) {
            weapon.SetAlwaysTransformed(false);
            weapon.OnTransformChangedServerside -= OnTransformChangedServerside;
        }

        parent.onBasicAttackCreated -= OnBasicAttackCreated;
    }

    private void OnTransformChangedServerside(bool isTransformed) {
        // Runs on every change regardless of the isTransformed value, applying cravingBuffAmount.
        parent.Networkowner.unitAvatar.ApplyBuff(cravingbuffPrefab,cravingBuffAmount);
    }

    private void OnBasicAttackCreated(int idx, ProjectileBase projectile) {
        if (parent && parent.GetWeaponParameter("IsTransformed") == 1&& parent.Networkowner && projectile) {
            
            var melee = projectile as MeleeCollision;
            if (melee != null) {
                // For MaxHp 250 with the defaults, 250 / 10 = 25, times 2 = 50 extra percent.
                var value = (parent.Networkowner.unitAvatar.MaxHp / maxHpPerDamageAmount) * maxHpPerDamagePercent;
                melee.additionalDamagePercent += value;
                
                var cost = parent.Networkowner.unitAvatar.hp - hpCost;
                // Clamped so the cost never drops HP below 1; HP 8 minus 10 gives -2, which
                // becomes 1.
                if (cost < 1) cost = 1;
                
                parent.Networkowner.unitAvatar.SetHp(cost);
            }
        }
    }
}
