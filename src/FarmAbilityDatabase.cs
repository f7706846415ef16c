using System.Collections.Generic;

/// <summary>
/// The table of farm abilities, id to name,
/// read from Resources/Data/FarmAbilities.xml. No lookup is called on it yet.
/// </summary>
public static class FarmAbilityDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("FarmAbilities");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
