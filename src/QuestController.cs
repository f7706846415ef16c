using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's quest progress, on the player's object; the reward chests it fills keep it as
/// their owner. IsDoingQuest tells whether a destiny quest is under way (doingQuests, by id).
/// </summary>
public class QuestController : MonoBehaviour
{
    public readonly List<int> doingQuests = new List<int>();

    public bool IsDoingQuest(int id)
    {
        return doingQuests.Contains(id);
    }
}
