using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Askard's arena, placed with its boss spawner: the points its patterns move to and aim by (the
/// teleport points and their centre, the laser corners, the darkness point, the tentacle lines, the
/// blood-rain sides), the area where lasting tentacles may stay, and the root barrier that rises
/// and breaks before the cave door when Askard dies.
/// </summary>
public class BossEnvironment_Askard : BossEnvironment
{
    public List<Transform> teleportPoints = new List<Transform>();
    public Transform teleportCenterPoint;
    public List<Transform> cornerPoints = new List<Transform>();
    public Transform darknessPoint;
    public List<Transform> tentacleLines = new List<Transform>();
    public List<Transform> tentacleLines_H = new List<Transform>();
    public Transform remainArea_lb;
    public Transform remainArea_rt;
    public Transform bloodRainLeftsidePoint;
    public Transform bloodRainRightsidePoint;

    [Header("Barrier")]
    public AskardRootRoomBarrier barrierPrefab;
    public Transform barrierCreatePoint;
    public Transform caveDoor;
}
