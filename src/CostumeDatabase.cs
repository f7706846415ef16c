/*
 * Initialize fills the costume and skin maps from the XML and keeps each costume's element aside.
 * The first FindCostumeByID for a costume then reads its startingItems and clearUnlocks from that
 * element and drops it, so item lists are filled once. Destroy empties all three maps, so
 * Initialize must run again before lookups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Costumes and their skins, read from Resources/Data/Costumes.xml, where each Costume element
/// lists its Skin elements and the first one is the costume's default. Item ids refer to
/// ItemDatabase, which is loaded after this, so they are resolved on first use.
/// </summary>
public static class CostumeDatabase
{
    private static readonly Dictionary<string, CostumeEntity> costumes = new Dictionary<string, CostumeEntity>();
    private static readonly Dictionary<string, CostumeSkinEntity> skins = new Dictionary<string, CostumeSkinEntity>();
    /// <summary>
    /// Each costume's own XML element, kept until its item lists are filled and removed once they
    /// are.
    /// </summary>
    private static readonly Dictionary<CostumeEntity, XElement> unresolvedItems = new Dictionary<CostumeEntity, XElement>();

    public static int Count => costumes.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Costumes").Elements("Costume"))
        {
            CostumeEntity costume = DatabaseFile.Create<CostumeEntity>(e);
            costume.id = (string)e.Attribute("id");
            costume.onlyCanUseDefaultWeapon = (bool?)e.Attribute("onlyCanUseDefaultWeapon") ?? false;
            costume.stats.AddRange(DatabaseFile.List(e, "stats"));
            // A repeated id replaces the earlier costume in this map; repeated skin ids do the
            // same below.
            costumes[costume.id] = costume;
            unresolvedItems[costume] = e;

            foreach (XElement s in e.Elements("Skin"))
            {
                CostumeSkinEntity skin = DatabaseFile.Create<CostumeSkinEntity>(s);
                skin.skinID = (string)s.Attribute("id");
                skin.relatedCostumeID = costume.id;
                skin.skinPrefab = DatabaseFile.Prefab(s, "prefab");
                // canLookBack defaults to true when the attribute is absent; the other flags
                // default to false.
                skin.canLookBack = (bool?)s.Attribute("canLookBack") ?? true;
                skin.containsAttackAnimation = (bool?)s.Attribute("containsAttackAnimation") ?? false;
                skins[skin.skinID] = skin;
            }
        }
    }

    public static void Destroy()
    {
        costumes.Clear();
        skins.Clear();
        unresolvedItems.Clear();
    }

    public static CostumeEntity FindCostumeByID(string id)
    {
        CostumeEntity costume = id == null ? null : costumes.GetValueOrDefault(id);
        // Remove succeeds only on the first lookup of a costume, so later lookups never add the
        // items twice.
        if (costume && unresolvedItems.Remove(costume, out XElement e))
        {
            costume.startingItems.AddRange(Items(e, "startingItems"));
            costume.clearUnlocks.AddRange(Items(e, "clearUnlocks"));
        }
        return costume;
    }

    public static CostumeSkinEntity GetCostumeSkinByID(string skinID)
    {
        return skinID == null ? null : skins.GetValueOrDefault(skinID);
    }

    /// <summary>
    /// The first skin listed for the costume, or null.
    /// </summary>
    public static CostumeSkinEntity FindDefaultCostumeSkin(string costumeID)
    {
        // Scans every skin; a costume with no skins gives null.
        return skins.Values.FirstOrDefault(skin => skin.relatedCostumeID == costumeID);
    }

    private static IEnumerable<ItemEntity> Items(XElement e, string attribute)
    {
        // For example, "3, 7" looks up items 3 and 7. Ids that find no item are dropped, and a
        // non-numeric id makes int.Parse throw.
        return DatabaseFile.List(e, attribute).Select(id => ItemDatabase.FindItemById(int.Parse(id))).Where(item => item);
    }
}
