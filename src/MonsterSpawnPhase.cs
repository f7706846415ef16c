using System;
using System.Collections.Generic;

/// <summary>
/// One wave of a battle: the units it spawns and when it counts as cleared, letting the next wave
/// come.
/// </summary>
[Serializable]
public class MonsterSpawnPhase
{
    public SpawnPhaseClearType clearType = SpawnPhaseClearType.CLEAR;
    public List<MonsterSpawnData> spawnDatas = new List<MonsterSpawnData>();
}
