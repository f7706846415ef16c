using UnityEngine;

/// <summary>
/// A named place on a floor where travelling players appear (for example "FLOORSTARTING"); the
/// object's name is the spawn point's name.
/// </summary>
public class AreaSpawnPointProp : MonoBehaviour
{
    public Vector3 SpawnPoint => transform.position;
}
