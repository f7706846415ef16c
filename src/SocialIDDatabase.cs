using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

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
            socialID.alignment = DatabaseFile.Enum(e, "alignment", EFactionAlignment.Neutral);
            socialID.startingFaction = ScriptableObject.CreateInstance<ScriptableObject>();
            socialID.startingFaction.name = (string)e.Attribute("faction") ?? "Neutral";
            if (e.Attribute("role") != null)
            {
                socialID.npcRole = ScriptableObject.CreateInstance<RoleGraph>();
                socialID.npcRole.name = (string)e.Attribute("role");
            }
            socialID.proceduralMerchantType = DatabaseFile.Enum(e, "merchantType", EProceduralMerchantType.None);
            socialID.startingMoney = (int?)e.Attribute("startingMoney") ?? 0;
            socialID.startingItems.AddRange(DatabaseFile.List(e, "startingItems").Select(id => ItemDatabase.FindItemById(int.Parse(id))).Where(item => item));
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
