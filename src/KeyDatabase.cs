using System.Collections.Generic;

/// <summary>
/// The table of keys, id to name,
/// read from Resources/Data/Keys.xml. No lookup is called on it yet.
/// </summary>
public static class KeyDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Keys");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
