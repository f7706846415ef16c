using System;

/// <summary>
/// A miracle offered to a player, as sent over the network: the miracle's id and the seed
/// (instanceID) the instance ids of its items are made from.
/// </summary>
[Serializable]
public struct MiracleMetadata
{
    public int instanceID;
    public string id;
}
