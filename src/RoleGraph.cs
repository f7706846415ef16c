using System.Collections;
using System.Linq;
using UnityEngine;
using XNode;

/// <summary>
/// An NPC's role: its conversation, a graph of ConversationNodes; the NPC's AI is told the role by
/// its name. A talk runs a copy of it for the speaking NPC (Self); CurrentTalkingPanel is the
/// talking panel, open while the local player listens. Run walks the steps from the first
/// conversation node of the graph, each one's DoSomething and then MoveNext, until a step leads
/// nowhere; while the panel is open the camera looks at each step's focus target.
/// </summary>
public class RoleGraph : NodeGraph
{
    public UnitAI_NewBasic Self;
    public UI_TalkingPanel CurrentTalkingPanel;

    public IEnumerator Run()
    {
        ConversationNode node = nodes.OfType<ConversationNode>().FirstOrDefault();
        while (node)
        {
            if (CurrentTalkingPanel && GameCamera.Instance.targetTracker)
            {
                GameCamera.Instance.targetTracker.SetTempTarget(node.GetFocusTarget());
            }
            yield return node.DoSomething();
            node = node.MoveNext();
        }
    }
}
