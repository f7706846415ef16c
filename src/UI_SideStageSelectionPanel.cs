using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown to the host when the party may take a side story before the main quest goes on: one
/// entry per side-story quest with how many players cleared it. Once open, each quest's stage shows
/// as a copy of stagePrefab under content, named by the stage; choosing one loads it through the
/// requesting player (ServerLoadStage at the requested position).
/// </summary>
public class UI_SideStageSelectionPanel : UIBase
{
    public Button stagePrefab;
    public Transform content;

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

    public override void OnOpened()
    {
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        for (int questIdx = 0; questIdx < quests.Count; questIdx++)
        {
            string[] stages = quests[questIdx].quest.relatedSideStoryStages;
            for (int stageIdx = 0; stageIdx < stages.Length; stageIdx++)
            {
                int q = questIdx, s = stageIdx;
                Button stage = Instantiate(stagePrefab, content);
                stage.name = stages[stageIdx];
                stage.onClick.AddListener(() => SelectStage(q, s));
            }
        }
    }

    public void SelectStage(int questIdx, int stageIdx)
    {
        string stage = quests[questIdx].quest.relatedSideStoryStages[stageIdx];
        Close();
        if (requested) requested.ServerLoadStage(requestPosition, stage);
    }
}
