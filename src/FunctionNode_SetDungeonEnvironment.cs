/*
 * Asks the server, through a command on the actor avatar, to set dungeon environment variable id
 * to value, then continues to the next node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/던전 환경변수 변경", 700)]
public class FunctionNode_SetDungeonEnvironment : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    [Input( connectionType = XNode.Node.ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
    public UnitAvatar actor;

    public string id = "DungeonEnvironmentId";
    public int value = 1;

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        var actorAvatar = GetInputValue("actor", actor);

        // Only the client that owns the actor sends the command, since Mirror commands are sent
        // from owned objects. With a missing actor, or on a client without ownership, nothing
        // happens.
        if (actorAvatar && actorAvatar.isOwned) {
            actorAvatar.CmdSetDungeonEnvironment(id, value);
        }
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
