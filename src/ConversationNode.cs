using System.Collections;
using UnityEngine;
using XNode;

/// <summary>
/// A step of an NPC's conversation, a node of its RoleGraph (Parent). The graph's Run walks the
/// steps: DoSomething does the step (a coroutine, which may wait), then MoveNext gives the step
/// its flow output leads to, null ending the conversation. GetFocusTarget is what the camera
/// looks at during the step: the speaking NPC, unless a node points elsewhere.
/// </summary>
public abstract class ConversationNode : Node
{
    public RoleGraph Parent => graph as RoleGraph;

    public virtual IEnumerator DoSomething()
    {
        yield break;
    }

    public abstract ConversationNode MoveNext();

    public virtual Transform GetFocusTarget()
    {
        return Parent.Self.transform;
    }
}
