using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map of the run's floors. Opening it reads the local player's current floor
/// (CurrentFloor) and lists the floors of its stage that the map shows (floors: those not hidden,
/// and those the current floor leads to). MoveTo(floorGuid) travels to a floor the current floor
/// leads to (connectionToOtherFloors): the host starts the party's move (MoveFloorViaWorldmap, at the
/// floor's start) and closes the map, while another player asks the party to go there
/// (MoveToFloorAppeal). SetMoveSound picks the travel sound for the next move; MovementPing marks
/// the floor the party is moving to, and MovementAppeal the floors other players ask to go to
/// (each ask counted), until the map closes.
/// </summary>
public class UI_NewWorldMapPanel : UIBase
{
    public int MoveSoundIdx { get; private set; }
    public string PingedFloorGuid { get; private set; } = "";
    public readonly Dictionary<string, int> appeals = new Dictionary<string, int>();
    public FloorData CurrentFloor { get; private set; }
    public readonly List<FloorData> floors = new List<FloorData>();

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

    public override void OnOpened()
    {
        floors.Clear();
        DungeonManager.Instance.generatedFloors.TryGetValue(GameCamera.Instance.Observer.currentFloorGuid, out FloorData current);
        CurrentFloor = current;
        if (current != null)
        {
            floors.AddRange(DungeonManager.Instance.GetAllFloorInStage(current.stageName).FindAll(floor =>
                !floor.isHidden || Array.IndexOf(current.connectionToOtherFloors, floor.guid) >= 0));
        }
    }

    public void MoveTo(string floorGuid)
    {
        if (CurrentFloor == null || Array.IndexOf(CurrentFloor.connectionToOtherFloors, floorGuid) < 0)
        {
            return;
        }

        PlayerAvatar player = GameCamera.Instance.Observer;
        if (player.isServer)
        {
            player.MoveFloorViaWorldmap(floorGuid, true, "FLOORSTARTING");
            Close();
        }
        else
        {
            player.MoveToFloorAppeal(floorGuid);
        }
    }

    public override void OnClosed()
    {
        PingedFloorGuid = "";
        appeals.Clear();
    }
}
