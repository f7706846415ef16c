// Stand-in for Heathen's LobbyData: a Steam lobby, here a record in this process's lobby table
// (owner, members, whether it is joinable, its data by key, the users kicked from it); a lobby id
// converts to it. A default LobbyData is no lobby. The data of an in-process lobby is at hand at
// once, so RequestData only tells whether the lobby exists. A lobby manager converts to the lobby it
// holds (none for no manager). The owner kicks a member with KickMember; another user of
// this machine enters with Join. A member going (kicked or leaving) raises evtUserLeft on the
// managers that hold the lobby.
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
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly HashSet<ulong> kicked = new HashSet<ulong>();
        }

        internal static readonly Dictionary<ulong, Record> lobbies = new Dictionary<ulong, Record>();

        public ulong id;

        internal Record record => lobbies.TryGetValue(id, out Record r) ? r : null;

        public static implicit operator LobbyData(ulong id) => new LobbyData { id = id };
        public static implicit operator LobbyData(LobbyManager manager) => manager ? manager.Lobby : default;

        public static bool operator ==(LobbyData x, LobbyData y) => x.id == y.id;
        public static bool operator !=(LobbyData x, LobbyData y) => x.id != y.id;
        public override bool Equals(object obj) => obj is LobbyData other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();

        public bool IsValid => record != null;
        public LobbyMemberData Owner => new LobbyMemberData { lobby = this, user = record != null ? record.owner : default };
        public bool IsOwner => record != null && record.owner.id == UserData.Me.id;

        /// <summary>The lobby's data under key; "" when unset.</summary>
        public string this[string key] => record != null && record.data.TryGetValue(key, out string value) ? value : "";

        public string Name => this["name"];
        public string GameVersion => this["z_heathenGameVersion"];

        public LobbyMemberData[] Members
        {
            get
            {
                LobbyData lobby = this;
                return record == null ? new LobbyMemberData[0] : record.members.Select(u => new LobbyMemberData { lobby = lobby, user = u }).ToArray();
            }
        }

        public bool RequestData()
        {
            return IsValid;
        }

        /// <summary>Another user enters this joinable lobby (what Steam reports of a friend joining).</summary>
        public bool Join(UserData user)
        {
            Record r = record;
            if (r == null || !r.joinable || r.kicked.Contains(user.id) || r.members.Contains(user)) return false;
            r.members.Add(user);
            foreach (LobbyManager manager in Holders()) manager.evtUserJoined.Invoke(user);
            return true;
        }

        internal void RaiseUserLeft(UserData user)
        {
            foreach (LobbyManager manager in Holders()) manager.evtUserLeft.Invoke(new UserLobbyLeaveData { user = user });
        }

        /// <summary>The live managers that hold this lobby.</summary>
        LobbyManager[] Holders()
        {
            ulong lobbyId = id;
            return LobbyManager.live.Where(manager => manager.Lobby.id == lobbyId).ToArray();
        }

        public void KickMember(UserData user)
        {
            new LobbyMemberData { lobby = this, user = user }.Kick();
        }

        public void RemoveFromKickList(UserData user)
        {
            record?.kicked.Remove(user.id);
        }
    }
}
