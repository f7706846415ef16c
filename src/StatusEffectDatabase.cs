using System.Collections.Generic;

/// <summary>
/// The table of status effects, id to name,
/// read from Resources/Data/StatusEffects.xml. No lookup is called on it yet.
/// </summary>
public static class StatusEffectDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("StatusEffects");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
