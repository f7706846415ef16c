// Stand-in for Mirror's RemoteCalls: the registry that weaver output fills (in static constructors)
// with the handler of each remote call, looked up by the call's full name when it arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror.RemoteCalls
{
    public delegate void RemoteCallDelegate(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection);

    public static class RemoteProcedureCalls
    {
        static readonly Dictionary<string, (Type componentType, RemoteCallDelegate function)> rpcs = new Dictionary<string, (Type, RemoteCallDelegate)>();

        public static void RegisterRpc(Type invokeClass, string functionFullName, RemoteCallDelegate func)
        {
            rpcs[functionFullName] = (invokeClass, func);
        }

        /// <summary>Runs the handler registered under functionFullName on component.</summary>
        internal static void Invoke(string functionFullName, NetworkReader reader, NetworkBehaviour component, NetworkConnectionToClient senderConnection)
        {
            if (!rpcs.TryGetValue(functionFullName, out var invoker) || !invoker.componentType.IsInstanceOfType(component))
            {
                Debug.LogWarning("Found no receiver for incoming RPC [" + functionFullName + "] on " + component.name + ".");
                return;
            }
            try
            {
                invoker.function(component, reader, senderConnection);
            }
            catch (Exception e)
            {
                // As on a Mirror client, a failing call is logged where it runs, not thrown to the sender.
                Debug.LogException(e);
            }
        }
    }
}
