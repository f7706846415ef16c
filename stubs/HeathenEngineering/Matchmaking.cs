// Stand-in for Heathen's API.Matchmaking.Client: EventLobbyDataUpdate is raised when a lobby's data
// arrives (at once, for the in-process lobbies, when LobbyData.RequestData asks for it).
using UnityEngine.Events;

namespace HeathenEngineering.SteamworksIntegration
{
    public static partial class API
    {
        public static class Matchmaking
        {
            public static class Client
            {
                public static UnityEvent<LobbyDataUpdateEventData> EventLobbyDataUpdate { get; } = new UnityEvent<LobbyDataUpdateEventData>();
            }
        }
    }
}
