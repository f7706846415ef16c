/*
 * Shows one lobby member's name, a host marker and a kick button. The button is active only when
 * the local user owns the lobby and the entry is someone else. KickUser asks for confirmation. On
 * yes, and only on the running Mirror server, it finds the spawner with the member's Steam ID and
 * disconnects its client. It then removes the member from the lobby in either case.
 */
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UI_MultiplayerUserIcon : MonoBehaviour
{
    public LobbyData lobbyData = null;
    public UserData userData;

    [Header("Host")]
    public Image hostImage;

    public TextMeshProUGUI userNameText;
    public RawImage faceImage;

    [Header("Kick")]
    public GameObject kickButton;

    public LocalizedString kickSureMessage = new LocalizedString("UI_Multiplayer_KickSure");

    /// <summary>
    /// Both fields must be set before UpdateState, which reads the nickname, the lobby owner and
    /// the owner flag.
    /// </summary>
    public void SetUserData(UserData data, LobbyData lobby)
    {
        userData = data;
        lobbyData = lobby;
        UpdateState();
    }

    public void SetAvatar(Texture2D avatar)
    {
        // A missing avatar keeps whatever texture was shown before.
        if (avatar)
            faceImage.texture = avatar;
    }

    public void UpdateState()
    {
        userNameText.text = userData.Nickname;
        hostImage.gameObject.SetActive(lobbyData.Owner.user == userData);
        kickButton.SetActive(lobbyData.IsOwner && !userData.Equals(UserData.Me));
    }

    public void KickUser()
    {
        if (lobbyData.IsOwner)
        {
            // The owner can never kick themselves, even though the button is already hidden for
            // that entry.
            if (userData.Equals(UserData.Me)) return;

            UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo
                (
                    Loc.Convert(kickSureMessage.ToString(), "USERNAME", userData.Nickname, true),
                    () =>
                    {
                        // On a client without an active server this step is skipped and only the
                        // lobby kick below runs.
                        if (NetworkServer.active)
                        {
                            NetworkConnectionToClient connection = null;

                            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
                            {
                                if (spawner.steamID == userData.SteamId)
                                {
                                    connection = spawner.PlayerAvatar.connectionToClient;
                                    break;
                                }
                            }

                            // When no spawner matches the Steam ID nothing is disconnected, but
                            // the lobby kick still happens.
                            if(connection != null)
                                connection.Disconnect();
                        }

                        lobbyData.KickMember(userData);
                    }
                    , null, false);
        }
    }
}
