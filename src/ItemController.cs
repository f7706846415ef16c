using UnityEngine;

/// <summary>
/// The player's item-use component, one of the player prefab's parts that PlayerAvatar finds on
/// its object.
/// </summary>
public class ItemController : MonoBehaviour
{
}
