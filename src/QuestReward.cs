using System;

/// <summary>
/// One reward of a quest: its type, and for an Item reward the item it gives.
/// </summary>
[Serializable]
public class QuestReward
{
    public EQuestRewardType type;
    public ItemEntity itemValue;
}
