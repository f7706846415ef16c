using Mirror;

/// <summary>
/// How a spawned enemy makes its entrance. The prefabs live in the resources folder
/// "AvatarApperance"; DungeonManager spawns one of each on the server and finds it by the prefab's
/// name for the spawners.
/// </summary>
public class AvatarSpawn_Apperance : NetworkBehaviour
{
}
