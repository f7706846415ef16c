using System.Collections.Generic;

/// <summary>
/// The table of switches, id to name,
/// read from Resources/Data/Switches.xml. No lookup is called on it yet.
/// </summary>
public static class SwitchDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Switches");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
