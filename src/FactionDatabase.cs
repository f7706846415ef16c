using System.Collections.Generic;

/// <summary>
/// The table of factions, id to name,
/// read from Resources/Data/Factions.xml. No lookup is called on it yet.
/// </summary>
public static class FactionDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Factions");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
