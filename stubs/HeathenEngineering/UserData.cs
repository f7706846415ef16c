// Stand-in for Heathen's UserData: a Steam user. There is one, the local user Me; no sign-in.
namespace HeathenEngineering.SteamworksIntegration
{
    public struct UserData
    {
        public ulong id;
        public string Nickname;

        public static UserData Me { get; } = new UserData { id = 1, Nickname = "Player" };
    }
}
