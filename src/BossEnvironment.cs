using Mirror;

/// <summary>
/// The arena a boss fights in, placed with its boss spawner; its position is the arena's centre.
/// </summary>
public class BossEnvironment : NetworkBehaviour
{
}
