using System.Collections.Generic;

/// <summary>
/// The table of lore entries, id to name,
/// read from Resources/Data/Lore.xml. No lookup is called on it yet.
/// </summary>
public static class LoreDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Lore");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
