using UnityEngine.UI;

/// <summary>
/// The game's button with its cheering press effect: a Button whose onClick runs while it is
/// interactable.
/// </summary>
public class UI_HorayButton : Button
{
}
