using System;

/// <summary>
/// The game's language (Instance): OnLanguageChanged tells the texts on screen, with the new
/// culture and language, when the player picks another one.
/// </summary>
public class LocalizationManager
{
    public static LocalizationManager Instance { get; } = new LocalizationManager();

    public event Action<string> OnLanguageChanged;
}
