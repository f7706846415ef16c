using UnityEngine;

/// <summary>
/// A quest-board event of the grassland town stage: the floor it sends the party to and its
/// threat. Essential events always get a node; anvil-first events can take the Anvil event.
/// </summary>
public class GrasslandTownEventEntity : ScriptableObject
{
    public string id = "";
    public FloorGenerator floorPrefab;
    public EFloorThreatType threatType;
    public bool isEssential;
    public bool isAnvilFirstReward;
}
