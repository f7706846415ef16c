using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The session: the game's network manager starts as host and spawns the player prefab.</summary>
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

        manager.RestartGame(false, 1);
        Assert.True(NetworkServer.active);
        Assert.Equal(1, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        Assert.NotSame(spawned, Assert.Single(PlayerSpawner.MultiplayerList));
        Assert.Equal(0, SaveManager.Current.GetInt("DeathCount", 0));
    }
}
