/*
 * Stacks attack speed on the server each time the greatsword starts one of the swings listed in
 * targetSwing, capped at maxAddableAttackSpeed. Update removes the whole stack once
 * attackSpeedResetTimer fires, and disable unhooks the event and removes it too.
 */
using System;
using System.Linq;
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonGreatsword_BasicAttackFaster : WeaponAddon
{
    public int addSpeedPerAttack = 5;
    public int maxAddableAttackSpeed = 50;
    
    public Timer attackSpeedResetTimer = new(1.2f);

    public int[] targetSwing = { 3, 4 };

    /// <summary>
    /// The amount currently applied to the owner's AttackSpeed stat; every change removes it first,
    /// so the stat never counts it twice.
    /// </summary>
    public int addedAttackSpeed;

    void Update() {
        if(isServer)
            if (addedAttackSpeed > 0&&attackSpeedResetTimer.Update(Time.deltaTime)) {
                parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);
                addedAttackSpeed = 0;
            }
    }

    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        parent.OnStartAttackServerside += AddAttackSpeed;
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();

        parent.OnStartAttackServerside -= AddAttackSpeed;

        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);
        addedAttackSpeed = 0;
    }

    void AddAttackSpeed(int idx) {

        if (targetSwing.Contains(idx)) {
            attackSpeedResetTimer.SetTimer(0);
            parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -addedAttackSpeed);

            addedAttackSpeed += addSpeedPerAttack;
            // With 5 per swing and a cap of 50, ten qualifying swings reach 50 and further ones
            // stay there.
            if (addedAttackSpeed > maxAddableAttackSpeed) addedAttackSpeed = maxAddableAttackSpeed;
            
            parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed,addedAttackSpeed);
        }
    }
}
