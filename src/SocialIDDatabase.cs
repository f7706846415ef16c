/*
 * Reads NPC identities from the SocialIDs database file into a table keyed by name, filling each
 * entity's fields from XML attributes and using defaults where an attribute is absent. Role assets
 * are cached by role name, so identities that name the same role share one RoleGraph. Initialize
 * fills both tables, FindByName and FindRoleByName read them, and Destroy empties them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

/// <summary>
/// NPC identities by name, read from Resources/Data/SocialIDs.xml, and the roles they name.
/// </summary>
public static class SocialIDDatabase
{
    private static readonly Dictionary<string, SocialIDEntity> socialIDs = new Dictionary<string, SocialIDEntity>();
    private static readonly Dictionary<string, RoleGraph> roles = new Dictionary<string, RoleGraph>();

    public static int Count => socialIDs.Count;

    public static void Initialize()
    {
        foreach (XElement e in DatabaseFile.Load("SocialIDs").Elements("SocialID"))
        {
            SocialIDEntity socialID = DatabaseFile.Create<SocialIDEntity>(e);
            // Without a nameKey attribute, the identity's own name serves as the localization key.
            socialID.aName = new LocalizedString((string)e.Attribute("nameKey") ?? socialID.name);
            socialID.personality = DatabaseFile.Enum(e, "personality", EPersonality.Rational);
            socialID.avatarPrefab = DatabaseFile.Prefab(e, "prefab");
            socialID.alignment = DatabaseFile.Enum(e, "alignment", EFactionAlignment.Neutral);
            socialID.startingFaction = ScriptableObject.CreateInstance<ScriptableObject>();
            socialID.startingFaction.name = (string)e.Attribute("faction") ?? "Neutral";
            string role = (string)e.Attribute("role");
            if (role != null)
            {
                // The first identity naming a role loads it from Resources under that name, or
                // makes a blank RoleGraph if none is found; later identities reuse the cached one.
                if (!roles.TryGetValue(role, out socialID.npcRole))
                {
                    socialID.npcRole = roles[role] = Resources.Load<RoleGraph>(role) ?? ScriptableObject.CreateInstance<RoleGraph>();
                    socialID.npcRole.name = role;
                }
            }
            socialID.proceduralMerchantType = DatabaseFile.Enum(e, "merchantType", EProceduralMerchantType.None);
            socialID.startingMoney = (int?)e.Attribute("startingMoney") ?? 0;
            // Each listed id is parsed with int.Parse, which throws on non-numeric text; ids with
            // no matching item are dropped.
            socialID.startingItems.AddRange(DatabaseFile.List(e, "startingItems").Select(id => ItemDatabase.FindItemById(int.Parse(id))).Where(item => item));
            socialID.overridePeacrfulAIType = (bool?)e.Attribute("overridePeacefulAIType") ?? false;
            socialID.peacefulAIType = DatabaseFile.Enum(e, "peacefulAIType", UnitAI_NewBasic.EPeacefulAIType.Wander);
            // An identity whose name is already present replaces the earlier entry.
            socialIDs[socialID.name] = socialID;
        }
    }

    public static void Destroy()
    {
        socialIDs.Clear();
        roles.Clear();
    }

    public static SocialIDEntity FindByName(string name)
    {
        // An unknown name gives null.
        return socialIDs.GetValueOrDefault(name);
    }

    /// <summary>The role that social ids name, or null.</summary>
    public static RoleGraph FindRoleByName(string name)
    {
        return roles.GetValueOrDefault(name);
    }
}
