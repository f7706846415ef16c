// Stand-in for Mirror's remote-call and sync attributes: markers only. As on a Mirror host, calling
// a [Command], [ClientRpc] or [TargetRpc] method runs its body at once, and [Server]/[Client]
// methods run since the host is both.
using System;

namespace Mirror
{
    /// <summary>A method a client calls to run on the server.</summary>
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    /// <summary>A method the server calls to run on every client.</summary>
    public class ClientRpcAttribute : Attribute
    {
        public int channel;
    }

    /// <summary>A method the server calls to run on one client.</summary>
    public class TargetRpcAttribute : Attribute
    {
    }

    /// <summary>A method meant to run on the server only (warns elsewhere in Mirror).</summary>
    public class ServerAttribute : Attribute
    {
    }

    /// <summary>A method meant to run on the server only (silently skipped elsewhere in Mirror).</summary>
    public class ServerCallbackAttribute : Attribute
    {
    }

    /// <summary>A method meant to run on clients only.</summary>
    public class ClientAttribute : Attribute
    {
    }

    /// <summary>A field the server synchronises to clients; the hook names the change handler.</summary>
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }
}
