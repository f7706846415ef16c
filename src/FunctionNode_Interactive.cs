/*
 * When the conversation reaches this step, every Interactable within 2 units of the actor's
 * position plus offset is triggered with the actor as its user. The step then passes to the next
 * node. The actor comes from the connected port if one is wired, else from the inspector field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/상호작용", 700)]
public class FunctionNode_Interactive : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, TypeConstraint.Strict)] public UnitAvatar actor;
    /// <summary>
    /// Moves the search centre away from the actor's pivot. With the default, an actor at (3, 1, 0)
    /// searches around (3, 3).
    /// </summary>
    public Vector3 offset = new Vector3(0, 2, 0);

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();

        var actorAvatar = GetInputValue("actor", actor);

        if (actorAvatar) {
            Debug.Log($"{actorAvatar} : 상호작용 {actorAvatar.transform.position + offset}");

            foreach (var hit in Physics2D.CircleCastAll(actorAvatar.transform.position + offset, 2f, Vector2.zero, 0f)) {
                // Skips the actor's own transform so it never triggers itself.
                if (hit.transform != actorAvatar.transform) {
                    Interactable i = hit.transform.GetComponent<Interactable>();
                    if (i) {
                        i.Interactive(actorAvatar.gameObject);
                    }
                }
            }
        }
    }

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }
}
