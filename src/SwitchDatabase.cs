using System.Collections.Generic;

/// <summary>
/// The table of switches, id to name,
/// read from Resources/Data/Switches.xml. GetName gives a switch's name (its id when not listed).
/// </summary>
public static class SwitchDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("Switches");
    }

    public static string GetName(string id)
    {
        return names.TryGetValue(id, out string name) ? name : id;
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
