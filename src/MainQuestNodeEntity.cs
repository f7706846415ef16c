using UnityEngine;

/// <summary>
/// One step of the main quest: its chapter and sub-chapter, its place in the quest order, the
/// side-story stages it opens and whether it must be finished in town. Loaded by QuestDatabase.
/// </summary>
public class MainQuestNodeEntity : ScriptableObject
{
    public string nodeID = "";
    public int questChapterNum;
    public int subChapterNum;
    public int questOrder;
    public string[] relatedSideStoryStages = new string[0];
    public bool mustBeCompletedInTown;
}
