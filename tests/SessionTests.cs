/*
 * Checks the network manager's session flow after boot. Starting as host from a loaded save spawns
 * one local player spawner holding the profile's sapphires. RestartGame moves to another race's
 * gate while keeping the same dungeon manager on the server and saving the run's sapphires. Later
 * starts apply the saved starting weapon, talent points and hard-mode reward. Two facts check that
 * going to the title closes panels that are open.
 */
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The session: the game's network manager starts as host, spawns the player prefab and restarts in another race's lobby, the next run taking what the save keeps.</summary>
public class SessionTests : EngineTest
{
    [Fact]
    public void HostSpawnsThePlayerWithTheProfilesDataAndRestartsInAnotherRaceKeepingTheRunsSapphires()
    {
        Program.Boot();
        BratavexNetworkManager manager = (BratavexNetworkManager)NetworkManager.singleton;

        // Load must succeed before the current save is edited; the sapphires are set before
        // StartHost so the spawned player reads them.
        Assert.True(SaveManager.Load("SLOT1"));
        SaveManager.Current.SetInt("Sapphire", 7);
        manager.StartHost();

        // CurrentGame reads 0 after the host starts and 1 after RestartGame(false, 1).
        Assert.Equal(0, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        PlayerSpawner spawned = Assert.Single(PlayerSpawner.MultiplayerList);
        Assert.True(spawned.isHost && spawned.isLocalPlayer);
        // The host's spawner is the first player, index 0.
        Assert.Equal(0, spawned.currentPlayerIdx);
        Assert.Equal(7, spawned.LocalDataStorage.GetSapphire());

        // the run earned 3 (a boss's reward) and spent 1 (a sapphire door)
        spawned.NetworksapphireInRun += 3;
        // The spent sapphire is counted in the local storage, not in the synced run value.
        spawned.LocalDataStorage.sapphireUseInRun += 1;
        DungeonManager dungeon = DungeonManager.Instance;
        // The restart keeps the same DungeonManager running as server but spawns a new
        // PlayerSpawner in place of the old one.
        manager.RestartGame(false, 1);
        EngineLoop.RunFrames(90, Frame);
        Assert.True(NetworkServer.active);
        Assert.Same(dungeon, DungeonManager.Instance);
        Assert.True(dungeon.isServer);
        Assert.Equal("GrasslandTown_Gate", dungeon.generatedFloors[GameCamera.Instance.Observer.currentFloorGuid].name);
        Assert.Equal(1, SaveManager.CurrentRun.GetInt("CurrentGame", -1));
        Assert.NotSame(spawned, Assert.Single(PlayerSpawner.MultiplayerList));
        // DeathCount stays 0, so this restart is not counted as a death.
        Assert.Equal(0, SaveManager.Current.GetInt("DeathCount", 0));
        // 9 is the 7 saved plus the 3 earned minus the 1 spent; it is written to the profile and
        // read by the new spawner.
        Assert.Equal(9, SaveManager.Current.GetInt("Sapphire", 0));
        Assert.Equal(9, PlayerSpawner.MultiplayerList[0].LocalDataStorage.GetSapphire());
    }

    [Fact]
    public void ARunAfterADeathStartsWithTheSavedWeaponAndEveryStartWithTheSavedTalents()
    {
        Program.Boot();
        PlayerAvatar avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        // the first race's start: no weapon until the blacksmith
        Assert.Null(avatar.GetComponent<WeaponControllerSimple>().currentWeapon);
        float maxHp = avatar.MaxHp;

        // the quartermaster keeps the crossbow, two talent points are saved, and the party falls
        SaveManager.Current.SetInt("StartingWeaponID", 3);
        // The weapon id and talent points are written to the save before the restart so the next
        // start reads them.
        SaveManager.Current.SetInt("PassivePoint_1", 2);
        ((BratavexNetworkManager)NetworkManager.singleton).RestartGame();
        // After 90 frames the new observer holds weapon 3 and passive stat 1 at 2, and its max hp
        // is 4 above the value read before.
        EngineLoop.RunFrames(90, Frame);
        avatar = GameCamera.Instance.Observer;
        Assert.Equal(3, avatar.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
        Assert.Equal(2, avatar.GetPassiveStat(1));
        Assert.Equal(maxHp + 4, avatar.MaxHp);
    }

    [Fact]
    public void AStartKeepsTheTalentPointsAHardModeRewardAdded()
    {
        Program.Boot();
        Assert.True(SaveManager.Load("SLOT1"));
        // a hard-mode clear received the reward of one more point, and six points were saved
        SaveManager.Current.SetString("HardModeReceivedReward", "b1e6b4a2-6d2f-4c1e-9a5e-1f0a1c2d3e41");
        // Six points are saved for passive 1 before the host starts.
        SaveManager.Current.SetInt("PassivePoint_1", 6);
        NetworkManager.singleton.StartHost();
        PlayerAvatar avatar = PlayerSpawner.MultiplayerList[0].GetComponent<PlayerAvatar>();
        // The cap and the applied points are checked together; both must be 6, so all six saved
        // points are kept.
        Assert.Equal((6, 6), (avatar.maxPassivePoint, avatar.GetPassiveStat(1)));
    }

    [Fact]
    public void GoingToTheTitleShutsThePauseMenuAndTheProfileChosenAgainHasItsChaptersLobby()
    {
        Program.Boot();
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        UI_PausePanel pause = UIManager.Instance.GetElement<UI_PausePanel>();
        pause.Open();
        pause.GoToTitle();
        // Yes confirms the go-to-title box, after which the pause panel must be closed.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().Yes();
        Assert.False(pause.IsOpened);
        // The Slot1 button chooses the profile again from the title; 90 frames later the lobby
        // reports chapter 1 and shows its banner.
        GameObject.Find("Slot1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        EngineLoop.RunFrames(90, Frame);
        Assert.Equal(1, DungeonManager.Instance.dungeonEnvironment["ChapterNum"]);
        Assert.NotNull(GameObject.Find("Chapter1Banner"));
    }

    [Fact]
    public void GoingToTheTitleShutsTheLevelUpRewardLeftOpen()
    {
        Program.Boot();
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        // Adding 100 exp opens the reward panel, which is confirmed open before leaving.
        GameCamera.Instance.Observer.GetComponent<LevelController>().AddExp(100);
        UI_SephiriteRewardPanel reward = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
        Assert.True(reward.IsOpened);
        UIManager.Instance.GetElement<UI_PausePanel>().GoToTitle();
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().Yes();
        // Going to the title and confirming must close the reward panel.
        Assert.False(reward.IsOpened);
    }
}
