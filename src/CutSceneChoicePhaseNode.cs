/*
 * Shows a dialogue choice menu and holds the cut-scene until an entry is picked. DoMicroEvent
 * gathers the CutSceneChoiceNode entries wired to the choices output, opens the panel with them in
 * graph order, then polls each frame until the panel callback stores an index. MoveNext uses that
 * index to hand control to the picked choice node, which continues from its own output.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 선택지 페이즈", 1000)]
public class CutSceneChoicePhaseNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public TopdownActorRenderingMetadata target;
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output] public CutSceneChoiceOutput choices;

    /// <summary>
    /// Filled by DoMicroEvent in the same order the panel shows the entries, so a callback index
    /// maps straight to an entry here.
    /// </summary>
    List<ConversationChoice> openedChoices;


    int selectedChoice;
    public override IEnumerator DoMicroEvent()
    {
        List<CutSceneChoiceNode> choices = new List<CutSceneChoiceNode>();
        for (int i = 0; i < GetOutputPort("choices").ConnectionCount; i++)
        {
            var choice = GetOutputPort("choices").GetConnection(i).node as CutSceneChoiceNode;
            choices.Add(choice);
        }

        // Ascending graph y, so a choice at y -50 is listed before one at y 100.
        choices.Sort((a, b) => a.position.y.CompareTo(b.position.y));

        openedChoices = new List<ConversationChoice>();
        foreach (var choice in choices)
        {
            // An unconnected active port yields the choice's own active flag.
            openedChoices.Add(new ConversationChoice(choice.choiceName, choice.GetInputValue("active", choice.active), choice));
        }

        UI_ConversationChoicePanel choicePanel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        choicePanel.SetChoices(openedChoices, (idx) =>
        {
            if (CutScenePlayer.Current)
            {
                selectedChoice = idx;
            }
            else if (NetworkServer.active)
            {
                selectedChoice = idx;
            }
        }, CutScenePlayer.Current || NetworkServer.active);

        choicePanel.Open();

        var metaData = GetInputValue<TopdownActorRenderingMetadata>("target", null);
        if (metaData)
        {
            choicePanel.transform.position = metaData.transform.position;
        }
        else if (CombatManager.Instance.CurrentPlayer != null)
        {
            choicePanel.transform.position = CombatManager.Instance.CurrentPlayer.transform.position;
        }

        // -1 means no pick yet.
        selectedChoice = -1;
        while (selectedChoice == -1)
        {
            yield return null;
        }
    }

    public override CutSceneNode MoveNext()
    {
        return openedChoices[selectedChoice].Node as CutSceneNode;
    }

    public override void ForceStopMicroEvent()
    {
        base.ForceStopMicroEvent();
        var choicePanel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        if (choicePanel)
        {
            choicePanel.Close();
        }
    }
}
