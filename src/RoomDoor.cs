using UnityEngine;

/// <summary>
/// A door of a battle room: closed while the room's battle runs, its collider blocking the way,
/// and open again after.
/// </summary>
public class RoomDoor : MonoBehaviour
{
    public bool IsClosed { get; private set; }

    public void Close()
    {
        SetClosed(true);
    }

    public void Open()
    {
        SetClosed(false);
    }

    private void SetClosed(bool closed)
    {
        IsClosed = closed;
        if (TryGetComponent(out Collider2D blocker))
        {
            blocker.enabled = closed;
        }
    }
}
