using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named NPC identity: its personality and alignment, the avatar prefab spawned for it, the
/// faction it starts in, its role, the goods it sells, its starting money and items and whether
/// it overrides its peaceful AI (with peacefulAIType). Loaded by SocialIDDatabase; its name is the
/// identity's name.
/// </summary>
public class SocialIDEntity : ScriptableObject
{
    public LocalizedString aName = new LocalizedString();
    public EPersonality personality;
    public EFactionAlignment alignment;
    public GameObject avatarPrefab;
    /// <summary>The faction asset the spawned avatar joins; its name is the faction's id.</summary>
    public ScriptableObject startingFaction;
    public RoleGraph npcRole;
    public EProceduralMerchantType proceduralMerchantType;
    public int startingMoney;
    public List<ItemEntity> startingItems = new List<ItemEntity>();
    public bool overridePeacrfulAIType;
    public UnitAI_NewBasic.EPeacefulAIType peacefulAIType;
}
