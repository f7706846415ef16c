/*
 * Lists every spawned player as an icon while the panel is open. The list is rebuilt on open and
 * each time a client disconnects from the server, and destroyed on close. Connect stores the local
 * spawner and subscribes to the server disconnect event; Disconnect undoes both. Each rebuild
 * picks the first icon with a visible player-info button as the default selection.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class UI_MultiplayerUserListPanel : UIBase, IUIPlayerSettable
{
    public RectTransform contentsZone;
    public UI_MultiplayerInDungeonUserIcon user;

    private List<UI_MultiplayerInDungeonUserIcon> userIcons = new List<UI_MultiplayerInDungeonUserIcon>();
    private PlayerSpawner mySpawner;

    public void Connect(GameObject playerObject)
    {
        mySpawner = playerObject.GetComponent<PlayerSpawner>();
        // Connect and Disconnect must be paired, or the handler is added more than once.
        NetworkServer.OnDisconnectedEvent += OnServerDisconnected;
    }

    public void Disconnect()
    {
        mySpawner = null;
        NetworkServer.OnDisconnectedEvent -= OnServerDisconnected;
    }

    public override void OnOpened()
    {
        base.OnOpened();

        UpdateUserList();
    }

    public override void OnClosed()
    {
        base.OnClosed();

        Clear();
    }

    private void OnServerDisconnected(NetworkConnectionToClient client)
    {
        UpdateUserList();
    }

    private void UpdateUserList()
    {
        Clear();

        // Clear runs before this check, so a disconnect while the panel is closed still leaves no
        // stale icons.
        if (!IsOpened)
            return;

        // Reset so that the first qualifying icon of this rebuild becomes the default again.
        defaultSelectable = null;

        foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
        {
            if (spawner != null)
            {
                UI_MultiplayerInDungeonUserIcon userIcon = Instantiate(user, contentsZone).GetComponent<UI_MultiplayerInDungeonUserIcon>();
                // mySpawner must already be set by Connect, since its host flag is read here. A
                // player with no cached avatar gets the dictionary's default value.
                userIcon.SetUser(this, spawner, ScreenFader.Instance.avatars.GetValueOrDefault(spawner.steamID), mySpawner.isHost, spawner == mySpawner);
                userIcons.Add(userIcon);

                if (!defaultSelectable && userIcon.showPlayerInfoButton.activeSelf)
                {
                    defaultSelectable = userIcon.showPlayerInfoButton;
                }
            }
        }
    }

    private void Clear()
    {
        foreach (UI_MultiplayerInDungeonUserIcon i in userIcons)
        {
            // Icons that are already destroyed are skipped before the list is emptied.
            if (i)
                Destroy(i.gameObject);
        }

        userIcons.Clear();
    }
}
