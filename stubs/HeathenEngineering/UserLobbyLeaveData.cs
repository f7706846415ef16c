// Stand-in for Heathen's UserLobbyLeaveData: the user who left a lobby.
namespace HeathenEngineering.SteamworksIntegration
{
    public struct UserLobbyLeaveData
    {
        public UserData user;
    }
}
