using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shown to the host when the party may take a side story before the main quest goes on: one
/// entry per side-story quest with how many players cleared it. Choosing a quest's stage loads it
/// through the requesting player (ServerLoadStage at the requested position).
/// </summary>
public class UI_SideStageSelectionPanel : UIBase
{
    public readonly List<PlayerAvatar.QuestClearData> quests = new List<PlayerAvatar.QuestClearData>();
    PlayerAvatar requested;
    Vector3 requestPosition;

    public void Open(List<PlayerAvatar.QuestClearData> quests, PlayerAvatar requested, Vector3 requestPosition)
    {
        this.quests.Clear();
        this.quests.AddRange(quests);
        this.requested = requested;
        this.requestPosition = requestPosition;
        Open();
    }

    public void SelectStage(int questIdx, int stageIdx)
    {
        string stage = quests[questIdx].quest.relatedSideStoryStages[stageIdx];
        Close();
        if (requested) requested.ServerLoadStage(requestPosition, stage);
    }
}
