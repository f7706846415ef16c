using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// The lore entries by id, read from Resources/Data/Lore.xml: how each is told (type, display,
/// image prefab path), its dialog prop group and its description key.
/// </summary>
public static class LoreDatabase
{
    private static readonly Dictionary<string, LoreEntity> entries = new Dictionary<string, LoreEntity>();

    public static int Count => entries.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("Lore").Elements())
        {
            LoreEntity lore = DatabaseFile.Create<LoreEntity>(e);
            lore.id = (string)e.Attribute("id");
            lore.type = DatabaseFile.Enum(e, "type", ELoreType.Speech);
            lore.displayType = DatabaseFile.Enum(e, "display", ELoreDisplayType.Dialog);
            lore.dialogPropGroupName = (string)e.Attribute("group") ?? "";
            lore.description = new LocalizedString((string)e.Attribute("description") ?? "");
            lore.imagePrefab = DatabaseFile.Prefab(e, "image");
            entries[lore.id] = lore;
        }
    }

    public static void Destroy()
    {
        entries.Clear();
    }

    public static LoreEntity FindById(string id)
    {
        return entries.GetValueOrDefault(id);
    }
}
