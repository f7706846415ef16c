using Mirror;
using UnityEngine;

/// <summary>
/// The arena a boss fights in, placed with its boss spawner; its position is the arena's centre.
/// The boss zone's corners lie relative to it (the patterns that fill or cross the arena aim by
/// them), and it hosts the coroutines that must outlive the boss's own object.
/// </summary>
public class BossEnvironment : NetworkBehaviour
{
    public Vector2 bossZone_lb = new Vector2(-8, -6);
    public Vector2 bossZone_rt = new Vector2(8, 6);

    public Vector3 BossZoneBottomLeft => transform.position + (Vector3)bossZone_lb;
    public Vector3 BossZoneTopRight => transform.position + (Vector3)bossZone_rt;
    public float bossZoneLeftSide => bossZone_lb.x;
    public float bossZoneRightSide => bossZone_rt.x;
    public float bossZoneBottomSide => bossZone_lb.y;
    public float bossZoneTopSide => bossZone_rt.y;
    public Vector3 BossZoneCenter => (BossZoneBottomLeft + BossZoneTopRight) / 2f;
}
