using UnityEngine;

/// <summary>
/// The player's farm-ability component, one of the player prefab's parts that PlayerAvatar finds
/// on its object.
/// </summary>
public class FarmAbilityController : MonoBehaviour
{
}
