using System;

/// <summary>
/// One generated floor of a run's map (a world-map node): which prefab it loads, its seed, place
/// and links, and what it holds. Made by a stage's GenerateStage; DungeonManager keeps it by guid
/// and saves it as JSON in the run save.
/// </summary>
[Serializable]
public class FloorData
{
    public string guid = "";
    public string name = "";
    public string stageName = "";
    public string bossHard = "";
    public int seed;
    /// <summary>
    /// Place in the world: the floor's prefab is put at (globalX, globalY) * 500.
    /// </summary>
    public int globalX;
    public int globalY;
    /// <summary>
    /// Row of the node on the world map (0 is the stage's first floor, -1 a hidden floor).
    /// </summary>
    public int nodeProgress;
    public float nodeAnchoredPositionX;
    public float nodeAnchoredPositionY;
    public uint prefabAssetId;
    public EFloorMainEventType mainEventType;
    public EFloorThreatType threatType;
    public int difficulty;
    /// <summary>
    /// Disturbance key of a hard battle ("" for none).
    /// </summary>
    public string disturbance = "";
    public bool isHidden;
    public bool hasTraveler;
    public int hiddenRoomCount;
    /// <summary>
    /// 0: none, 1: merchant, 2: red merchant, -1: no merchant can be placed here.
    /// </summary>
    public int generateMerchantType;
    /// <summary>
    /// Guids of the floors this node leads to.
    /// </summary>
    public string[] connectionToOtherFloors = new string[0];
    public string questBoardEventId = "";
    public bool isAnvilFirstReward;
    public bool cameraEffect_Sepia;
}
