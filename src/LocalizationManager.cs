using System;
using System.Collections.Generic;

/// <summary>
/// The game's language (Instance): OnLanguageChanged tells the texts on screen, with the new
/// culture and language, when the player picks another one. fontMaterialPresets holds the fonts'
/// presets by font name.
/// </summary>
public class LocalizationManager
{
    public static LocalizationManager Instance { get; } = new LocalizationManager();

    public event Action<string> OnLanguageChanged;

    public readonly Dictionary<string, FontMaterials> fontMaterialPresets = new Dictionary<string, FontMaterials>();
}
