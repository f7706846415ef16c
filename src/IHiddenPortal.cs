using UnityEngine;

/// <summary>
/// One end of a pair of hidden rifts: GetExitPosition is where its partner sends players.
/// </summary>
public interface IHiddenPortal
{
    Vector2 GetExitPosition();
}
