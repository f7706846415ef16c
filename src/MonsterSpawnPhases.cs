using System;
using System.Collections.Generic;

/// <summary>
/// A group of spawn phases for a battle of the given difficulty; an ambush waits for a player to
/// walk into its area before the first phase spawns.
/// </summary>
[Serializable]
public class MonsterSpawnPhases
{
    public int difficulty;
    public bool ambush;
    public List<MonsterSpawnPhase> phases = new List<MonsterSpawnPhase>();
}
