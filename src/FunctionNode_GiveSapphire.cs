/*
 * Adds a fixed sapphire amount to a player's local data, copies the new total into the current
 * save under "Sapphire", and optionally writes the save to storage. Avatars that are not players,
 * or a missing avatar, fail the pattern match and are skipped. MoveNext follows the "to"
 * connection.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/사파이어 선물", 700)]
public class FunctionNode_GiveSapphire : ConversationNode
{

    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    public int sapphire = 1;
    public bool isSave = true;
    
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public UnitAvatar avatar;
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        if (GetInputValue("avatar", this.avatar) is PlayerAvatar avatar)
        {
            var playerData = avatar.GetComponent<PlayerLocalDataStorage>();
            // The sum is assigned through Networksapphire, and the next line reads sapphire back
            // for the save; for example, 10 held plus 1 gives 11.
            playerData.Networksapphire = playerData.sapphire + sapphire;
            SaveManager.Current.SetInt("Sapphire", playerData.sapphire);

            // With isSave false, the total is only set on SaveManager.Current and is written out
            // by a later save.
            if (isSave)
            {
                SaveManager.Save();
            }
        }
    }

    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to");

        return (ConversationNode)port.Connection.node;
    }
}
