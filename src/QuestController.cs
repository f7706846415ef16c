using UnityEngine;

/// <summary>
/// The player's quest progress, on the player's object; the reward chests it fills keep it as
/// their owner.
/// </summary>
public class QuestController : MonoBehaviour
{
}
