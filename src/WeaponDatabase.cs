using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Weapons by id and the enhancements each can take, read from Resources/Data/Weapons.xml
/// (a weapon's enhancements attribute lists the ids of the weapons it can become).
/// </summary>
public static class WeaponDatabase
{
    private static readonly Dictionary<int, WeaponEntity> weapons = new Dictionary<int, WeaponEntity>();
    private static readonly Dictionary<int, int[]> enhancements = new Dictionary<int, int[]>();

    public static int Count => weapons.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Weapons").Elements("Weapon"))
        {
            WeaponEntity weapon = DatabaseFile.Create<WeaponEntity>(e);
            weapon.id = (int)e.Attribute("id");
            weapon.mainWeaponPrefab = DatabaseFile.Prefab(e, "prefab");
            weapons[weapon.id] = weapon;
            enhancements[weapon.id] = DatabaseFile.List(e, "enhancements").Select(int.Parse).ToArray();
        }
    }

    public static void Destroy()
    {
        weapons.Clear();
        enhancements.Clear();
    }

    public static WeaponEntity FindWeaponById(int id)
    {
        return weapons.GetValueOrDefault(id);
    }

    /// <summary>
    /// A new list of the weapon's enhancements; empty when it has none or is unknown.
    /// </summary>
    public static List<EnhancementMetadata> GetWeaponEnhancements(int id)
    {
        return enhancements.GetValueOrDefault(id, new int[0])
            .Where(weapons.ContainsKey)
            .Select(target => new EnhancementMetadata { enhanced = weapons[target] })
            .ToList();
    }
}
