/*
 * Adds an ACTION animation state to the Unit_Mage behaviour. The server calls StartAction, and
 * every client then raises actionTrigger so the animator goes from IDLE to ACTION and back.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_Valter : Unit_Mage
{
    Trigger actionTrigger = new Trigger(false);

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> customTransitionList = base.SetAnimationTransition();

        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "ACTION", new FSMTransitionCriteria(() => { return actionTrigger.IsTriggered(); }), false));
        customTransitionList.Add(new FSMTransitionMetadata("ACTION", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        return customTransitionList;
    }

    public void StartAction()
    {
        // Does nothing when called off the server.
        if(isServer)
            RpcStartAction();
    }

    [ClientRpc]
    void RpcStartAction()
    {
        actionTrigger.SetValue(true);
    }
}
