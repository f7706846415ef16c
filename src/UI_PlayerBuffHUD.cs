/*
 * Tracks the connected player's avatar and subscribes OnAddedBuff and OnRemovedBuff to its buff
 * events, removing both on Disconnect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerBuffHUD : UIBase, IUIPlayerSettable
{
    UnitAvatar playerAvatar;
    public UI_BuffHUD buffHudPrefab;

    Dictionary<CharacterBuff, UI_BuffHUD> instantiatedHUDs = new Dictionary<CharacterBuff, UI_BuffHUD>();

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();
        // When the object has no PlayerAvatar, nothing is subscribed, and Disconnect returns early
        // as well.
        if(!playerAvatar)
        {
            return;
        }

        playerAvatar.OnAddedBuff += OnAddedBuff;
        playerAvatar.OnRemovedBuff += OnRemovedBuff;
    }

    public void Disconnect()
    {
        if(!playerAvatar)
        {
            return;
        }

        playerAvatar.OnAddedBuff -= OnAddedBuff;
        playerAvatar.OnRemovedBuff -= OnRemovedBuff;
        this.playerAvatar = null;
    }

    void OnAddedBuff(CharacterBuff buff)
    {

    }

    void OnRemovedBuff(CharacterBuff buff)
    {

    }
}
