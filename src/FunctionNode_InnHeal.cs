/*
 * Heals the unit the conversation owner is talking to by a percentage and advances the day cycle,
 * both inside a screen fade-out callback. Nothing happens when no talking panel is open. Linking
 * this node's output to anything other than an EndRoleNode logs an error, but the connection is
 * still kept.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/여관 회복", 700)]
public class FunctionNode_InnHeal : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    public float healPercent = 50f;
    public float time = 0.1f;

    public override void OnCreateConnection(NodePort from, NodePort to)
    {
        base.OnCreateConnection(from, to);
        // Only connections that leave this node are checked; incoming links are never flagged.
        if (from.node == this && !(to.node is EndRoleNode))
        {
            Debug.LogError(Parent + ", 거래 노드 에러 : 커넥션은 End Role Node 이어져야 합니다.");
        }
    }
    
    public override IEnumerator DoSomething()
    {
      yield return base.DoSomething();

      if (Parent.CurrentTalkingPanel) 
      {
          var ai = Parent.Self;

          // The listener is captured before the fade, so the callback heals the avatar being
          // talked to at this moment.
          var listening = ai.CurrentTalkingAvatar;

          ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () =>
          {
              listening.HealPercent(healPercent);
              GameCamera.Instance.sunAndMoon.dayCycle.AddTime(time);
          }, true);
          // The node waits 0.33 seconds after starting the fade before it finishes; whether the
          // callback has run by then depends on ScreenFader.
          yield return new WaitForSeconds(0.33f);
      }
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}
