using System.Collections.Generic;

/// <summary>
/// The table of weapon skills, id to name,
/// read from Resources/Data/WeaponSkills.xml. No lookup is called on it yet.
/// </summary>
public static class WeaponSkillDatabase
{
    private static Dictionary<string, string> names = new Dictionary<string, string>();

    public static int Count => names.Count;

    public static void Initialize()
    {
        names = DatabaseFile.LoadNames("WeaponSkills");
    }

    public static void Destroy()
    {
        names.Clear();
    }
}
