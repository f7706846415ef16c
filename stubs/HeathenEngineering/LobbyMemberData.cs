// Stand-in for Heathen's LobbyMemberData: a user in a lobby. Kick, which only the lobby's owner
// can do, takes the member out of the lobby and puts them on its kick list; the lobby's managers
// hear the member left.
namespace HeathenEngineering.SteamworksIntegration
{
    public struct LobbyMemberData
    {
        public LobbyData lobby;
        public UserData user;

        public void Kick()
        {
            LobbyData.Record record = lobby.record;
            if (record == null || !lobby.IsOwner) return;
            ulong userId = user.id;
            record.members.RemoveAll(u => u.id == userId);
            record.kicked.Add(userId);
            lobby.RaiseUserLeft(user);
        }
    }
}
