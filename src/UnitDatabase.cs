using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Units' static data: the boss hard-mode entries (key to the status effects they apply), read
/// from Resources/Data/Units.xml.
/// </summary>
public static class UnitDatabase
{
    private static readonly Dictionary<string, string[]> bossHardEffects = new Dictionary<string, string[]>();

    public static int Count => bossHardEffects.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Units").Elements("BossHard"))
        {
            bossHardEffects[(string)e.Attribute("id")] = DatabaseFile.List(e, "effects");
        }
    }

    public static void Destroy()
    {
        bossHardEffects.Clear();
    }
}
