/// <summary>
/// The danger a floor holds, shown on its world-map node: a plain battle, a hard battle that
/// carries a disturbance, or a mini-boss.
/// </summary>
public enum EFloorThreatType
{
    Battle,
    HardBattle,
    MiniBoss
}
