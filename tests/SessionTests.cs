using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The session (G20): the game's network manager starts as host, spawns the player prefab and restarts in another race's lobby.</summary>
public class SessionTests : EngineTest
{
    [Fact]
    public void HostSpawnsThePlayerWithTheProfilesDataAndRestartsInAnotherRace()
    {
        Program.Boot();
        BratavexNetworkManager manager = (BratavexNetworkManager)NetworkManager.singleton;

        Assert.True(SaveManager.Load("SLOT1"));
        SaveManager.Current.SetInt("Sapphire", 7);
        manager.StartHost();

        Assert.Equal(0, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        PlayerSpawner spawned = Assert.Single(PlayerSpawner.MultiplayerList);
        Assert.True(spawned.isHost && spawned.isLocalPlayer);
        Assert.Equal(0, spawned.currentPlayerIdx);
        Assert.Equal(7, spawned.LocalDataStorage.GetSapphire());

        DungeonManager dungeon = DungeonManager.Instance;
        manager.RestartGame(false, 1);
        EngineLoop.RunFrames(90, Frame);
        Assert.True(NetworkServer.active);
        Assert.Same(dungeon, DungeonManager.Instance);
        Assert.True(dungeon.isServer);
        Assert.Equal("GrasslandTown_Gate", dungeon.generatedFloors[GameCamera.Instance.Observer.currentFloorGuid].name);
        Assert.Equal(1, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        Assert.NotSame(spawned, Assert.Single(PlayerSpawner.MultiplayerList));
        Assert.Equal(0, SaveManager.Current.GetInt("DeathCount", 0));
    }
}
