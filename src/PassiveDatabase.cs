/*
 * Reads each Passive element of the Passives file into a static list that GetAll and Find then
 * serve. Initialize appends without clearing, so calling it twice without Destroy in between lists
 * every passive twice.
 */
using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// Passives by id, in file order, read from Resources/Data/Passives.xml.
/// </summary>
public static class PassiveDatabase
{
    private static readonly List<PassiveEntity> passives = new List<PassiveEntity>();

    public static int Count => passives.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Passives").Elements("Passive"))
        {
            PassiveEntity passive = DatabaseFile.Create<PassiveEntity>(e);
            // The explicit casts on id and maxLevel throw when the attribute is missing, while
            // isDefault falls back to false and nameKey to the entity's name.
            passive.id = (ulong)e.Attribute("id");
            passive.aName = new LocalizedString((string)e.Attribute("nameKey") ?? passive.name);
            passive.isDefault = (bool?)e.Attribute("isDefault") ?? false;
            passive.maxLevel = (int)e.Attribute("maxLevel");
            passive.addStats.AddRange(DatabaseFile.List(e, "addStats"));
            passive.lv5PerkPrefab = DatabaseFile.Prefab(e, "lv5Perk");
            passive.lv10PerkPrefab = DatabaseFile.Prefab(e, "lv10Perk");
            passive.lv20PerkPrefab = DatabaseFile.Prefab(e, "lv20Perk");
            passives.Add(passive);
        }
    }

    public static void Destroy()
    {
        passives.Clear();
    }

    public static IReadOnlyList<PassiveEntity> GetAll()
    {
        return passives;
    }

    public static PassiveEntity Find(ulong id)
    {
        // Linear search returning the first match, or null when no passive has that id.
        return passives.Find(passive => passive.id == id);
    }
}
