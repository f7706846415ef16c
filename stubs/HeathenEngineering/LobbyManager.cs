// Stand-in for Heathen's LobbyManager: the component that holds the lobby the local user is in.
// Create opens a new lobby owned by the local user, tagged with this build's version (evtCreated,
// then evtEnterSuccess); Join enters a joinable lobby the user is not kicked from (evtEnterSuccess,
// else evtEnterFailed) and the owner can SetJoinable; leaving drops the user from the lobby
// (evtLeave; the other managers holding it hear evtUserLeft); a lobby left empty is closed. Another user entering the lobby (LobbyData.Join) raises
// evtUserJoined on the managers that hold it.
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

namespace HeathenEngineering.SteamworksIntegration
{
    public class LobbyManager : MonoBehaviour
    {
        internal static readonly List<LobbyManager> live = new List<LobbyManager>();

        public LobbyData Lobby;

        public UnityEvent<LobbyData> evtCreated = new UnityEvent<LobbyData>();
        public UnityEvent<LobbyData> evtEnterSuccess = new UnityEvent<LobbyData>();
        public UnityEvent<EChatRoomEnterResponse> evtEnterFailed = new UnityEvent<EChatRoomEnterResponse>();
        public UnityEvent evtLeave = new UnityEvent();
        public UnityEvent evtAskedToLeave = new UnityEvent();
        public UnityEvent<UserData> evtUserJoined = new UnityEvent<UserData>();
        public UnityEvent<UserLobbyLeaveData> evtUserLeft = new UnityEvent<UserLobbyLeaveData>();
        public UnityEvent<LobbyDataUpdateEventData> evtDataUpdated = new UnityEvent<LobbyDataUpdateEventData>();

        public bool HasLobby => Lobby.IsValid;
        public bool IsPlayerOwner => Lobby.IsOwner;
        public LobbyMemberData[] Members => Lobby.Members;

        private void Awake()
        {
            live.Add(this);
        }

        private void OnDestroy()
        {
            live.Remove(this);
        }

        public void Create()
        {
            Leave();
            ulong id = 109775240000000000UL + (ulong)LobbyData.lobbies.Count + 1;
            while (LobbyData.lobbies.ContainsKey(id)) id++;
            LobbyData.Record record = new LobbyData.Record { owner = UserData.Me };
            record.members.Add(UserData.Me);
            record.data["z_heathenGameVersion"] = Application.version;
            LobbyData.lobbies[id] = record;
            Lobby = id;
            evtCreated.Invoke(Lobby);
            evtEnterSuccess.Invoke(Lobby);
        }

        public void Leave()
        {
            LobbyData.Record record = Lobby.record;
            LobbyData left = Lobby;
            if (record != null)
            {
                record.members.RemoveAll(u => u.id == UserData.Me.id);
                if (record.members.Count == 0) LobbyData.lobbies.Remove(Lobby.id);
            }
            bool had = Lobby.id != 0;
            Lobby = default;
            if (had) evtLeave.Invoke();
            if (record != null) left.RaiseUserLeft(UserData.Me);
        }

        /// <summary>Enters the lobby if it exists and is joinable (leaving the one held before).</summary>
        public void Join(LobbyData lobby)
        {
            LobbyData.Record record = lobby.record;
            if (lobby.id == Lobby.id) return;
            if (record == null || !record.joinable || record.kicked.Contains(UserData.Me.id))
            {
                evtEnterFailed.Invoke(record == null ? EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist : EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed);
                return;
            }
            Leave();
            record.members.Add(UserData.Me);
            Lobby = lobby;
            evtEnterSuccess.Invoke(lobby);
        }

        public void SetJoinable(bool joinable)
        {
            LobbyData.Record record = Lobby.record;
            if (record != null && Lobby.IsOwner) record.joinable = joinable;
        }
    }
}
