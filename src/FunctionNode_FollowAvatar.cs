/*
 * Makes one unit follow another: the follower takes the leader's faction and is given the leader
 * through SetLeader. When the leader is a player, the follower's GameObject is first removed from
 * the network object list of every floor generator whose guid matches the player's current floor.
 * MoveNext follows the "to" connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/동료가 되기", 700)]
public class FunctionNode_FollowAvatar : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public UnitAvatar leader;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public UnitAvatar follower;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // Both units come only from connected ports, because the default is null and the inspector
        // fields are not read. Both ports must therefore supply non-null units for the calls
        // below.
        var leader = GetInputValue<UnitAvatar>("leader", null);
        var follower = GetInputValue<UnitAvatar>("follower", null);

        if (leader is PlayerAvatar)
        {
            // Every generator is checked, not just the first one whose guid matches.
            foreach (var fg in FloorGenerator.FloorGenerators)
            {
                if (((PlayerAvatar)leader).currentFloorGuid == fg.guid)
                {
                    fg.floorRelatedNetworkObjects.Remove(follower.gameObject);
                }
            }
        }
        
        Debug.Log("Leader : " + leader);
        Debug.Log("Follower : " + follower);
        follower.ChangeFaction(leader.faction);
        follower.SetLeader(leader, true);
    }
    
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
