using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world map of the run's floors. Opening it reads the local player's current floor
/// (CurrentFloor) and lists the floors of its stage that the map shows (floors: those not hidden,
/// and those the current floor leads to). MoveTo(floorGuid) travels to a floor the current floor
/// leads to (connectionToOtherFloors): the host starts the party's move (MoveFloorViaWorldmap, at the
/// floor's start) and closes the map, while another player asks the party to go there
/// (MoveToFloorAppeal). SetMoveSound picks the travel sound for the next move; MovementPing marks
/// the floor the party is moving to, and MovementAppeal the floors other players ask to go to
/// (each ask counted), until the map closes. Each listed floor shows as a node (a copy of nodePrefab
/// under content, named after the floor, " (1)" and on for the floors of the same name after the first)
/// whose click is MoveTo, clickable (interactable) where the current floor leads.
/// </summary>
public class UI_NewWorldMapPanel : UIBase
{
    public int MoveSoundIdx { get; private set; }
    public string PingedFloorGuid { get; private set; } = "";
    public readonly Dictionary<string, int> appeals = new Dictionary<string, int>();
    public FloorData CurrentFloor { get; private set; }
    public readonly List<FloorData> floors = new List<FloorData>();
    public Button nodePrefab;
    public Transform content;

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
        foreach (FloorData floor in floors)
        {
            Button node = Instantiate(nodePrefab, content);
            int same = floors.FindAll(other => other.name == floor.name).IndexOf(floor);
            node.name = same > 0 ? $"{floor.name} ({same})" : floor.name;
            node.interactable = Array.IndexOf(CurrentFloor.connectionToOtherFloors, floor.guid) >= 0;
            node.onClick.AddListener(() => MoveTo(floor.guid));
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
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}
