using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// NPC identities by name, read from Resources/Data/SocialIDs.xml.
/// </summary>
public static class SocialIDDatabase
{
    private static readonly Dictionary<string, SocialIDEntity> socialIDs = new Dictionary<string, SocialIDEntity>();

    public static int Count => socialIDs.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("SocialIDs").Elements("SocialID"))
        {
            SocialIDEntity socialID = DatabaseFile.Create<SocialIDEntity>(e);
            socialID.aName = new LocalizedString((string)e.Attribute("nameKey") ?? socialID.name);
            socialID.personality = DatabaseFile.Enum(e, "personality", EPersonality.Rational);
            socialID.avatarPrefab = DatabaseFile.Prefab(e, "prefab");
            socialID.startingMoney = (int?)e.Attribute("startingMoney") ?? 0;
            socialID.overridePeacrfulAIType = (bool?)e.Attribute("overridePeacefulAIType") ?? false;
            socialIDs[socialID.name] = socialID;
        }
    }

    public static void Destroy()
    {
        socialIDs.Clear();
    }

    public static SocialIDEntity FindByName(string name)
    {
        return socialIDs.GetValueOrDefault(name);
    }
}
