/*
 * Sets up a basic villager unit. On server start it adds its attack value as physical, fire, ice
 * and lightning damage stats. Its animator switches between IDLE and MOVE based on
 * IsAvailableMoveByInput.
 */
using Mirror;
using UnityEngine;

public class Unit_Villager : UnitAvatar
{
    public override void OnStartServer()
    {
        base.OnStartServer();

        // The same attack value is added once for each of the four damage stats.
        AddCustomStat(ECustomStat.PhysicalDamage, attack);

        AddCustomStat(ECustomStat.FireDamage, attack);
        AddCustomStat(ECustomStat.IceDamage, attack);
        AddCustomStat(ECustomStat.LightningDamage, attack);
    }

    public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
    {
        System.Collections.Generic.List<FSMTransitionMetadata> customTransitionList = base.SetAnimationTransition();
        //무브 트리거
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsAvailableMoveByInput; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsAvailableMoveByInput; }), false));
        return customTransitionList;
    }
}
