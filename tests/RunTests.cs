using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>G20 and G21: leaving the lobby starts the run on the race's first stage; a seed always lays out the same map.</summary>
public class RunTests : EngineTest
{
    [Fact]
    public void WalkingOffTheLobbyLoadsTheFirstStageAndASecondStartResumesIt()
    {
        Program.Boot();
        PlayerAvatar avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        DungeonManager.Instance.BoundOnServer(12345, 0);
        PlayerInputController.Instance.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(150, Frame);
        PlayerInputController.Instance.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrames(240, Frame);

        Assert.Equal("Tower1", SaveManager.CurrentRun.GetString("StageName1", ""));
        Assert.True(SaveManager.CurrentRun.GetBool("RunStarted", false));
        Assert.Equal("Tower1_Entrance", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        Assert.Equal(1, avatar.isInDungeon);
        string floor = avatar.currentFloorGuid;
        int floors = DungeonManager.Instance.generatedFloors.Count;

        NetworkManager.singleton.StopHost();
        EngineLoop.RunFrame(Frame);
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        Assert.Equal(floors, DungeonManager.Instance.generatedFloors.Count);
        Assert.Equal(floor, avatar.currentFloorGuid);
        Assert.Equal("0", DungeonManager.Instance.GetGlobalItemStatValue(12345, "Bound"));
    }

    [Fact]
    public void TheSameSeedLaysOutTheSameMapWithNewGuids()
    {
        Program.Boot();
        foreach (StageEntity stage in new[] { RaceDatabase.FindById(0).stages[0], RaceDatabase.FindById(1).stages[0] })
        {
            FloorData[] first = stage.GenerateStage(DungeonManager.Instance, 42, 1, true, true, false, "", 0);
            FloorData[] second = stage.GenerateStage(DungeonManager.Instance, 42, 1, true, true, false, "", 0);

            Assert.Equal(first.Select(f => f.name), second.Select(f => f.name));
            Assert.Equal(first.Select(f => f.threatType), second.Select(f => f.threatType));
            Assert.Equal(Links(first), Links(second));
            Assert.Empty(first.Select(f => f.guid).Intersect(second.Select(f => f.guid)));
        }
    }

    /// <summary>The map's links as indices into the floor list.</summary>
    static string Links(FloorData[] floors) =>
        string.Join("|", floors.Select(f => string.Join(",", f.connectionToOtherFloors.Select(guid => System.Array.FindIndex(floors, g => g.guid == guid)))));
}
