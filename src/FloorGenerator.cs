using System.Collections.Generic;
using Mirror;

/// <summary>
/// The component of a floor prefab: the floor's threat, reward event and whether it has an
/// exploration area, which stages read when they lay out a map. Every live floor is listed in
/// FloorGenerators.
/// </summary>
public class FloorGenerator : NetworkBehaviour
{
    public static readonly List<FloorGenerator> FloorGenerators = new List<FloorGenerator>();

    public EFloorThreatType floorThreatType;
    public EFloorMainEventType floorMainEventType;
    public bool isSafeFloor;
    /// <summary>
    /// The floor has an exploration area, where hidden rooms, a merchant or travelers can be placed.
    /// </summary>
    public bool ExplorationActivated;

    private void Awake()
    {
        FloorGenerators.Add(this);
    }

    private void OnDestroy()
    {
        FloorGenerators.Remove(this);
    }
}
