/*
 * Destroys the GameObject of a unit avatar, taken from the obj port or from the inspector value
 * when the port is unconnected, then continues along "to". A null or already destroyed avatar is
 * skipped by the Unity truthiness check.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/Destroy Avatar", 700)]
public class FunctionNode_Destroy : ConversationNode
{

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;


    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Override, Node.TypeConstraint.Strict)]
    public UnitAvatar obj;

    
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        var o = GetInputValue("obj", this.obj);

        if (o)
        {
            // Object.Destroy takes effect at the end of the frame, so the avatar still exists for
            // the rest of this frame.
            Object.Destroy(o.gameObject);
        }
    }
    
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
