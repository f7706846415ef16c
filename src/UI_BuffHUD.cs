using UnityEngine;

/// <summary>
/// The icon of one buff on the player's buff HUD (UI_PlayerBuffHUD keeps one a buff).
/// </summary>
public class UI_BuffHUD : MonoBehaviour
{
}
