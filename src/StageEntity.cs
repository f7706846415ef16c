using UnityEngine;

/// <summary>
/// A stage of a race: the asset that lays out the stage's floors (GenerateStage) and the bonus
/// stats its enemies get. DungeonManager generates a stage when the party enters it.
/// </summary>
public abstract class StageEntity : ScriptableObject
{
    /// <summary>
    /// The floor the stage starts on: the first element of the generated list.
    /// </summary>
    public FloorGenerator firstFloor;
    /// <summary>
    /// Vertical distance between two rows of nodes on the world map.
    /// </summary>
    public float distanceBetweenNodes = 90f;
    public int requireQuestProgress;
    public int stageLoadingScreenIdx;
    /// <summary>
    /// Enemy bonuses in this stage: HP and attack in percent, defence in points.
    /// </summary>
    public int additionalHP;
    public int additionalATK;
    public int additionalDEF;

    /// <summary>
    /// The stage's floors, made from seed (the same seed gives the same map, only the guids differ)
    /// at row stageOrder of the world. createMiracle and createAnvil allow those events,
    /// enhancedDisturbance turns battles into hard battles.
    /// </summary>
    public abstract FloorData[] GenerateStage(DungeonManager dungeon, int seed, int stageOrder, bool createMiracle, bool createAnvil, bool enhancedDisturbance, string bossGenerateParameter, int hardModeAllBoss);
}
