using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The AI base of NPC and monster units, beside the unit's UnitAvatar (Avatar). An NPC is given
/// its social identity through SetSocialID: its id (socialID), shown name, personality (whom the
/// unit attacks), alignment, role, merchant kind, and its starting money and items.
/// Talk (also what interacting with the unit does) starts its conversation, role, with a listener
/// (CurrentTalkingAvatar): a copy of the graph runs for this unit (Self) until it ends, and the
/// listener's ConversationListenBehaviour holds the local player and the talking panel meanwhile.
/// </summary>
public class UnitAI_NewBasic : NetworkBehaviour
{
    public string socialID;
    public LocalizedString socialName = new LocalizedString();
    public EFactionAlignment alignment;
    public string roleName = "";
    public EProceduralMerchantType merchantType;
    public readonly List<ItemEntity> items = new List<ItemEntity>();

    public RoleGraph role;

    public UnitAvatar Avatar { get; private set; }
    public UnitAvatar CurrentTalkingAvatar { get; private set; }
    RoleGraph runningRole;

    protected virtual void Awake()
    {
        Avatar = GetComponent<UnitAvatar>();
        if (TryGetComponent(out Interactable interactable))
        {
            interactable.OnInteraction += actor => Talk(actor.GetComponent<UnitAvatar>());
        }
    }

    /// <summary>
    /// Talks to listener: the conversation starts unless it runs already, and the listener takes
    /// the part of the listening one. Nothing happens without a role or while the talking panel
    /// is open.
    /// </summary>
    public void Talk(UnitAvatar listener)
    {
        if (!role || runningRole && runningRole.CurrentTalkingPanel)
        {
            return;
        }
        bool starts = !runningRole;
        if (starts)
        {
            runningRole = (RoleGraph)role.Copy();
            runningRole.Self = this;
        }
        CurrentTalkingAvatar = listener;
        runningRole.CurrentTalkingPanel = listener.TryGetComponent(out ConversationListenBehaviour ear) ? ear.Listen(this) : null;
        if (starts)
        {
            StartCoroutine(RunRole());
        }
    }

    IEnumerator RunRole()
    {
        yield return runningRole.Run();
        if (CurrentTalkingAvatar && CurrentTalkingAvatar.TryGetComponent(out ConversationListenBehaviour ear))
        {
            ear.StopListening();
        }
        CurrentTalkingAvatar = null;
        runningRole = null;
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
