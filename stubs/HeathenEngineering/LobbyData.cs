// Stand-in for Heathen's LobbyData: a Steam lobby, here a record in this process's lobby table
// (owner, members, whether it is joinable); a lobby id converts to it. A default LobbyData is no lobby.
using System.Collections.Generic;
using System.Linq;

namespace HeathenEngineering.SteamworksIntegration
{
    public struct LobbyData
    {
        internal sealed class Record
        {
            public UserData owner;
            public readonly List<UserData> members = new List<UserData>();
            public bool joinable = true;
        }

        internal static readonly Dictionary<ulong, Record> lobbies = new Dictionary<ulong, Record>();

        public ulong id;

        internal Record record => lobbies.TryGetValue(id, out Record r) ? r : null;

        public static implicit operator LobbyData(ulong id) => new LobbyData { id = id };

        public bool IsValid => record != null;
        public UserData Owner => record != null ? record.owner : default;
        public bool IsOwner => record != null && record.owner.id == UserData.Me.id;

        public LobbyMemberData[] Members
        {
            get
            {
                LobbyData lobby = this;
                return record == null ? new LobbyMemberData[0] : record.members.Select(u => new LobbyMemberData { lobby = lobby, user = u }).ToArray();
            }
        }
    }
}
