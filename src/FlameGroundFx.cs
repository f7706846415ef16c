/// <summary>
/// The fire on one cell of a flame ground, taken from DungeonManager's pool while the cell burns
/// and despawned when it stops burning.
/// </summary>
public class FlameGroundFx : Effect
{
}
