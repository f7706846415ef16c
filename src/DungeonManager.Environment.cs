using Mirror;
using UnityEngine;

/// <summary>
/// DungeonManager's reaction to a change of the dungeon environment (a run variable such as
/// ChapterNum, IsInDungeon or RedMerchant): the change is logged.
/// </summary>
public partial class DungeonManager
{
    void HandleDungeonEnvironmentChanged(SyncDictionary<string, int>.Operation op, string key, int value)
    {
        Debug.Log($"Dungeon environment {op}: {key} = {value}");
    }
}
