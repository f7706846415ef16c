using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The AI base of NPC and monster units, beside the unit's UnitAvatar (Avatar). An NPC is given
/// its social identity through SetSocialID: its id (socialID), shown name, personality (whom the
/// unit attacks), alignment, role, merchant kind, and its starting money and items.
/// </summary>
public class UnitAI_NewBasic : NetworkBehaviour
{
    public string socialID;
    public LocalizedString socialName = new LocalizedString();
    public EFactionAlignment alignment;
    public string roleName = "";
    public EProceduralMerchantType merchantType;
    public readonly List<ItemEntity> items = new List<ItemEntity>();

    public UnitAvatar Avatar { get; private set; }

    protected virtual void Awake()
    {
        Avatar = GetComponent<UnitAvatar>();
    }

    public void SetSocialID(string socialID, string nameKey, EPersonality personality, EFactionAlignment alignment, string roleName, EProceduralMerchantType merchantType, int money, List<ItemEntity> startingItems)
    {
        this.socialID = socialID;
        socialName = new LocalizedString(nameKey);
        this.alignment = alignment;
        this.roleName = roleName ?? "";
        this.merchantType = merchantType;
        Avatar.attackableTargetSelector = personality;
        Avatar.money = money;
        items.Clear();
        if (startingItems != null)
        {
            items.AddRange(startingItems);
        }
    }
}
