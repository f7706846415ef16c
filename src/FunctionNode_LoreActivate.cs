/*
 * Unlocks one lore entry for the object the game camera observes. The step fetches the
 * LoreController on GameCamera.Instance.Observer, hands it the inspector-set loreEntity, and
 * continues to the next node.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/로어 활성화", 700)]
public class FunctionNode_LoreActivate : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    public LoreEntity loreEntity;
    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        LoreController localPlayerLoreController = GameCamera.Instance.Observer.GetComponent<LoreController>();

        // If the observed object has no LoreController, nothing is unlocked and the step still
        // completes normally.
        if (localPlayerLoreController) {
            localPlayerLoreController.ActivateLore(loreEntity);
        }
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode;    //할 것 없다.
    }
}
