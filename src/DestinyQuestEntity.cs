using UnityEngine;

/// <summary>
/// A quest of a destiny chain. Its cleared state is the save key DestinyQuest_{id}_Cleared; it can
/// be accepted once the quest before it in the chain is cleared (the first of a chain always can).
/// </summary>
public class DestinyQuestEntity : ScriptableObject
{
    public int id;
    public DestinyQuestEntity nextQuest;

    /// <summary>
    /// The quest whose nextQuest this is; QuestDatabase links it.
    /// </summary>
    [System.NonSerialized] public DestinyQuestEntity previousQuest;

    public bool IsAcceptable => !previousQuest || SaveManager.Current.GetBool("DestinyQuest_" + previousQuest.id + "_Cleared");
}
