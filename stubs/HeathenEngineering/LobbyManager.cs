// Stand-in for Heathen's LobbyManager: the component that holds the lobby the local user is in.
// Join enters a joinable lobby the user is not kicked from (evtEnterSuccess, else evtEnterFailed)
// and the owner can SetJoinable; leaving drops the user from the lobby (evtLeave); a lobby left
// empty is closed. The other events come from other users, whom the in-process lobbies do not have.
using Steamworks;
using UnityEngine;
using UnityEngine.Events;

namespace HeathenEngineering.SteamworksIntegration
{
    public class LobbyManager : MonoBehaviour
    {
        public LobbyData Lobby;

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

        public void Leave()
        {
            LobbyData.Record record = Lobby.record;
            if (record != null)
            {
                record.members.RemoveAll(u => u.id == UserData.Me.id);
                if (record.members.Count == 0) LobbyData.lobbies.Remove(Lobby.id);
            }
            bool had = Lobby.id != 0;
            Lobby = default;
            if (had) evtLeave.Invoke();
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
