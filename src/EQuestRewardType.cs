/// <summary>
/// What a quest reward gives.
/// </summary>
public enum EQuestRewardType
{
    Item,
}
