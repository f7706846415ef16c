using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map of the run's floors. SetMoveSound picks the travel sound for the next move;
/// MovementPing marks the floor the party is moving to, and MovementAppeal the floors other
/// players ask to go to (each ask counted), until the map closes.
/// </summary>
public class UI_NewWorldMapPanel : UIBase
{
    public int MoveSoundIdx { get; private set; }
    public string PingedFloorGuid { get; private set; } = "";
    public readonly Dictionary<string, int> appeals = new Dictionary<string, int>();

    public void SetMoveSound(int moveSoundIdx)
    {
        MoveSoundIdx = moveSoundIdx;
    }

    public void MovementPing(string floorGuid)
    {
        PingedFloorGuid = floorGuid;
    }

    public void MovementAppeal(string floorGuid)
    {
        appeals[floorGuid] = appeals.GetValueOrDefault(floorGuid) + 1;
    }

    public override void OnClosed()
    {
        PingedFloorGuid = "";
        appeals.Clear();
    }
}
