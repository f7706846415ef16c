using System.Collections.Generic;

/// <summary>
/// The table of effect HUD entries, id to name,
/// read from Resources/Data/EffectHUDs.xml. No lookup is called on it yet.
/// </summary>
public static class EffectHUDDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("EffectHUDs");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
