using System.Collections.Generic;

/// <summary>
/// The table of avatar spawn groups, id to name,
/// read from Resources/Data/AvatarSpawns.xml. No lookup is called on it yet.
/// </summary>
public static class AvatarSpawnDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("AvatarSpawns");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
