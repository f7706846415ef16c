using System.Collections.Generic;

/// <summary>
/// The table of minimap element images, id to name,
/// read from Resources/Data/UIMinimapElementImages.xml. No lookup is called on it yet.
/// </summary>
public static class UIMinimapElementImageDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("UIMinimapElementImages");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
