// Stand-in for Heathen's UserData: a Steam user. The local user is Me (no sign-in); other users
// are those that the in-process lobbies hold.
namespace HeathenEngineering.SteamworksIntegration
{
    public struct UserData
    {
        public ulong id;
        public string Nickname;

        public static UserData Me { get; } = new UserData { id = 1, Nickname = "Player" };

        public ulong SteamId => id;
        public string Name => Nickname;
        public bool IsMe => id == Me.id;

        public static bool operator ==(UserData x, UserData y) => x.id == y.id;
        public static bool operator !=(UserData x, UserData y) => x.id != y.id;
        public override bool Equals(object obj) => obj is UserData other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }
}
