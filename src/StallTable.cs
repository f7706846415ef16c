/*
 * Connects a stall's interactable to a Safe so players can trade with its merchant. The prompt
 * changes when the merchant is dead, and use is blocked while the merchant is in battle.
 */
using UnityEngine;

public class StallTable : MonoBehaviour
{
    public Safe connectSafe;
    public Interactable interactable;
    public LocalizedString interactionText_Trade = new LocalizedString("Interaction_Trade");
    public LocalizedString interactionText_Steal = new LocalizedString("Interaction_Steal");

    public LocalizedString cantUseText = new LocalizedString("SystemMessage_CantUse");
    
    private void Awake()
    {
        // Without a connected safe, nothing from this class is attached to the interactable.
        if (connectSafe == null) return;
        
        interactable.OnInteraction += Interaction;
        interactable.InteractionString += () =>
        {
            // A live merchant gives the Trade prompt, a dead merchant gives Steal, and no merchant
            // gives the interactable's own description. Both Trade and Steal lead to the same
            // Trade call.
            return connectSafe.NetworkconnectedMerchant
                ? connectSafe.NetworkconnectedMerchant.Avatar.IsDead == false ? interactionText_Trade.ToString() : interactionText_Steal.ToString() : interactable.interactionDescription.ToString();
        };

    }

    private void Interaction(GameObject actor)
    {
        if (connectSafe.NetworkconnectedMerchant && connectSafe.NetworkconnectedMerchant.Avatar.IsInBattle)
        {
            // cannot use stall table in battle.
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(cantUseText.ToString());
            return;
        }
        
        connectSafe.Trade(actor);
    }
}
