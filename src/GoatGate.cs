using UnityEngine;

/// <summary>
/// A gate that shuts a boss arena while the fight's intro runs: closed, its collider blocks the
/// way; open, it lets through.
/// </summary>
public class GoatGate : MonoBehaviour
{
    public Collider2D blocker;

    public bool IsOpened { get; private set; } = true;

    public void Close()
    {
        IsOpened = false;
        if (blocker)
        {
            blocker.enabled = true;
        }
    }

    public void Open()
    {
        IsOpened = true;
        if (blocker)
        {
            blocker.enabled = false;
        }
    }
}
