/*
 * Listens to every hit the owner lands. On a critical or execution direct attack, it fires a
 * spread of spike bullets from the addon's position. The bullet count grows with the critical
 * damage rate. Each bullet's damage is a share of physical damage, scaled by the owner's weapon,
 * basic-attack and final damage bonuses.
 */
using System;
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_FireNeedleBullet : WeaponAddon
{
    [Header("Fire Needle Bullet")]
    public GameObject needleBulletPrefab;

    public int needleBulletCount = 3;
    public float needleBulletDamageRatio = 0.2f;

    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.OnAttackUnit += HandleAttackUnit;
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.OnAttackUnit -= HandleAttackUnit;
    }

    private void HandleAttackUnit(UnitAvatar target, DamageInstance instance) {
        if (target == null) return;
        
        if (instance.IsCriticalOrExecutionAttack ) {
            // The bullets are spawned with EDamageFromType.None, so their own crits fail this
            // check and can't chain into more bullets.
            if (instance.fromType == EDamageFromType.DirectAttack && instance.damageObject == null) {

                UnitAvatar avatar = parent.Networkowner.unitAvatar;
                Vector3 direction = target.transform.position;

                // Every 20 points above 50 adds one bullet; a rate of 100 gives 2.5, truncated to
                // 2, for 5 bullets in total.
                int additionalBullet = (int)((instance.criticalDamageRate - 50) / 20);
                if (additionalBullet < 0) additionalBullet = 0;
                
                for (int i = 0; i < needleBulletCount+additionalBullet; i++) {
                    Vector3 random = UnityEngine.Random.insideUnitCircle.normalized;
                    
                    float damage = avatar.GetCustomStat(ECustomStat.PhysicalDamage)*needleBulletDamageRatio;
                    // Each bonus multiplies the running total: 100 physical at 0.2 is 20, +10%
                    // weapon gives 22, and +10% basic gives 24.2.
                    damage += damage * avatar.GetCustomStat(ECustomStat.WeaponDamageBonus) * 0.01f;
                    damage += damage * avatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) * 0.01f;
                    damage += damage * (avatar.GetCustomStat(ECustomStat.FinalWeaponDamage)*0.01f);
                    
                    Bullet.Pool.Spawn(needleBulletPrefab, direction,true, 
                        EDamageFromType.None, "Weapon_Spike", 
                        damage, 
                        0,0,avatar,
                        avatar.GetHostileFactionLayers(EDamageFromType.None),
                        0.3f, 
                        transform.position,
                        transform.position+random*5,null,null,
                        0,
                        EDamageElementalType.Physical, 
                        true);
                }
            }
        }
    }
}
