using UnityEngine;

/// <summary>
/// Marks a text whose font follows the language; such a text's size is set from outside
/// (UI_PixelPerfectFontSizing.UpdateFontSize) once the font is changed.
/// </summary>
public class UI_LocalizationFontChanger : MonoBehaviour
{
}
