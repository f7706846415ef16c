using UnityEngine;

/// <summary>
/// Marks the player as a listener of conversations, one of the player prefab's parts that
/// PlayerAvatar finds on its object.
/// </summary>
public class ConversationListenBehaviour : MonoBehaviour
{
}
