using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon of one of the player's skills, which can be picked up and moved like an item.
/// </summary>
public class UI_PlayerSkillIcon : MonoBehaviour
{
    public Image icon;
}
