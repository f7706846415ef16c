using Mirror;

/// <summary>
/// Base of the networked props that hold an area of a floor (spawners, arenas): whether the area's
/// map element has been used up (a cleared battle), which its minimap icon shows.
/// </summary>
public class NetworkAreaProp : NetworkBehaviour
{
    [SyncVar] public bool isMapElementUsed;

    public bool NetworkisMapElementUsed { get => isMapElementUsed; set => isMapElementUsed = value; }

    protected virtual void OnDestroy()
    {
    }
}
