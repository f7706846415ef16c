/*
 * Keeps one profile row per lobby member under contentRoot, using a UserData-to-row dictionary so
 * that a member never gets two rows. Awake looks up the lobby manager on the SteamManager object
 * and subscribes to its enter, join and leave events. Entering adds rows for everyone except the
 * local user, a join adds a row and a leave destroys one.
 */
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SteamLobbyUserList : MonoBehaviour
{
    private LobbyManager networkLobby;
    public GameObject memberPrefab;
    public Transform contentRoot;
    /// <summary>
    /// Rows held in this map are destroyed only in HandleUserLeft.
    /// </summary>
    private Dictionary<UserData, GameObject> memberToUiMapping = new Dictionary<UserData, GameObject>();

    private void Awake()
    {
        // The Steam manager is found by its game object name.
        GameObject steamManager = SingletonObject.Find("SteamManager");
        // Without the SteamManager object or a LobbyManager on it, the list hides itself and never
        // subscribes.
        if (steamManager)
        {
            if (steamManager.TryGetComponent(out networkLobby))
            {
                networkLobby.evtEnterSuccess.AddListener(HandleLobbyEnter);
                networkLobby.evtUserJoined.AddListener(HandleUserJoined);
                networkLobby.evtUserLeft.AddListener(HandleUserLeft);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // networkLobby is null when Awake found no LobbyManager, and then there is nothing to
        // unsubscribe.
        if (networkLobby == null)
            return;
        networkLobby.evtEnterSuccess.RemoveListener(HandleLobbyEnter);
        networkLobby.evtUserJoined.RemoveListener(HandleUserJoined);
        networkLobby.evtUserLeft.RemoveListener(HandleUserLeft);
    }

    private void HandleLobbyEnter(LobbyData lobby)
    {
        foreach (LobbyMemberData member in lobby.Members)
        {
            if (member.user.IsMe)
                continue;
            GameObject memberInstance = Instantiate(memberPrefab, contentRoot);
            // The row is created before the duplicate check, so a user already in the map gets a
            // row that is destroyed right away with a warning.
            if (memberToUiMapping.TryAdd(member.user, memberInstance))
            {
                memberInstance.GetComponent<HeathenEngineering.SteamworksIntegration.UI.FriendProfile>().UserData = member.user;
                memberInstance.GetComponent<UI_MultiplayerUserIcon>().SetUserData(member.user, lobby);
            }
            else
            {
                Destroy(memberInstance);
                Debug.LogWarning($"Attempted to add a UI element for member {member.user.Name}, the attempted failed suggesting the user's already listed in the UI.");
            }
        }
    }

    private void HandleUserJoined(UserData user)
    {
        GameObject memberInstance = Instantiate(memberPrefab, contentRoot);
        if (memberToUiMapping.TryAdd(user, memberInstance))
        {
            memberInstance.GetComponent<HeathenEngineering.SteamworksIntegration.UI.FriendProfile>().UserData = user;
            memberInstance.GetComponent<UI_MultiplayerUserIcon>().SetUserData(user, networkLobby.Lobby);
        }
        else
        {
            Destroy(memberInstance);
            Debug.LogWarning($"Attempted to add a UI element for member {user.Name}, the attempted failed suggesting the user's already listed in the UI.");
        }
    }

    private void HandleUserLeft(UserLobbyLeaveData data)
    {
        // Users with no row, such as the local user skipped on enter, are ignored.
        if (memberToUiMapping.TryGetValue(data.user, out GameObject memberInstance))
        {
            memberToUiMapping.Remove(data.user);
            Destroy(memberInstance);
        }
    }
}
