// Stand-in for Heathen's API.App: the Steam app of this process, always initialized (one local
// user, no sign-in).
namespace HeathenEngineering.SteamworksIntegration
{
    public static partial class API
    {
        public static class App
        {
            public static bool Initialized => true;
        }
    }
}
