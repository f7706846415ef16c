/*
 * Switches the unit between IDLE and MOVE animation states by whether it may move on input, and,
 * on the server only, gives it physical, fire, ice and lightning damage stats all equal to attack.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class Unit_OinkShaman : UnitAvatar
{
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var list = base.SetAnimationTransition();
        list.Add(new("IDLE", "MOVE", new(() => IsAvailableMoveByInput)));
        list.Add(new("MOVE", "IDLE", new(() => !IsAvailableMoveByInput)));

        return list;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        
        AddCustomStat(ECustomStat.PhysicalDamage,  attack);
        AddCustomStat(ECustomStat.FireDamage,      attack);
        AddCustomStat(ECustomStat.IceDamage,       attack);
        AddCustomStat(ECustomStat.LightningDamage, attack);
        // Cooldown recovery speed is a fixed 200 and does not follow attack.
        AddCustomStat(ECustomStat.CooldownRecoverySpeed, 200);
    }
}
