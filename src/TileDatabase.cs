using System.Collections.Generic;

/// <summary>
/// The table of tiles, id to name,
/// read from Resources/Data/Tiles.xml. No lookup is called on it yet.
/// </summary>
public static class TileDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Tiles");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
