using UnityEngine;

/// <summary>
/// A UI element that shows the local player's state: the local player's object is handed to it
/// with Connect when that player starts, and taken back with Disconnect when it stops.
/// </summary>
public interface IUIPlayerSettable
{
    void Connect(GameObject playerObject);
    void Disconnect();
}
