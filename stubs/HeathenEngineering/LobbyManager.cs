// Stand-in for Heathen's LobbyManager: the component that holds the lobby the local user is in.
// Join enters a joinable lobby and the owner can SetJoinable; leaving drops the user from the lobby;
// a lobby left empty is closed.
using UnityEngine;

namespace HeathenEngineering.SteamworksIntegration
{
    public class LobbyManager : MonoBehaviour
    {
        public LobbyData Lobby;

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
            Lobby = default;
        }

        /// <summary>Enters the lobby if it exists and is joinable (leaving the one held before).</summary>
        public void Join(LobbyData lobby)
        {
            LobbyData.Record record = lobby.record;
            if (record == null || !record.joinable || lobby.id == Lobby.id) return;
            Leave();
            record.members.Add(UserData.Me);
            Lobby = lobby;
        }

        public void SetJoinable(bool joinable)
        {
            LobbyData.Record record = Lobby.record;
            if (record != null && Lobby.IsOwner) record.joinable = joinable;
        }
    }
}
