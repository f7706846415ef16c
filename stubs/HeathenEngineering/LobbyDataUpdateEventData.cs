// Stand-in for Heathen's LobbyDataUpdateEventData: the lobby whose data arrived.
namespace HeathenEngineering.SteamworksIntegration
{
    public struct LobbyDataUpdateEventData
    {
        public LobbyData lobby;
    }
}
