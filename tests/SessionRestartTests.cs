using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>G20: a restart keeps the scene's DungeonManager and begins the new run; a mid-saved run comes back.</summary>
public class SessionRestartTests : EngineTest
{
    /// <summary>The scene with the DungeonManager marked as a scene object; the host started on SLOT1.</summary>
    static BratavexNetworkManager StartScene()
    {
        List<GameObject> floors = new List<GameObject>();
        foreach (string name in new[] { "RabbitTown_Square", "RabbitTown_Home", "MultiZone", "RabbitTown_Memory" })
        {
            GameObject floor = Prefab<FloorGenerator>(name);
            GameObject start = new GameObject("FLOORSTARTING");
            start.transform.SetParent(floor.transform, false);
            start.transform.localPosition = new Vector3(3, 4, 0);
            start.AddComponent<AreaSpawnPointProp>();
            Resources.Register("Floors/" + name, floor);
            floors.Add(floor);
        }
        new GameObject("GameDataLoader").AddComponent<GameDataLoader>();
        new GameObject("Options").AddComponent<OptionsBinding>();
        GameCamera gameCamera = new GameObject("GameCamera").AddComponent<GameCamera>();
        gameCamera.targetTracker = gameCamera.gameObject.AddComponent<CameraTargetTracker>();
        new GameObject("CombatManager").AddComponent<CombatManager>();
        new GameObject("Input").AddComponent<PlayerInputController>();
        GameObject dungeon = new GameObject("DungeonManager");
        dungeon.AddComponent<NetworkIdentity>().sceneId = 1;
        dungeon.AddComponent<DungeonManager>();

        BratavexNetworkManager manager = new GameObject("NetworkManager").AddComponent<BratavexNetworkManager>();
        manager.spawnPrefabs.AddRange(floors);
        GameObject player = Prefab<PlayerSpawner>("Player");
        player.AddComponent<PlayerLocalDataStorage>();
        player.AddComponent<TopdownRigidbody>();
        player.AddComponent<TopdownActor>();
        player.AddComponent<GridInventory>();
        WeaponControllerSimple weapons = player.AddComponent<WeaponControllerSimple>();
        weapons.shoulder = player.AddComponent<WeaponShoulder>();
        player.AddComponent<SkillController>();
        player.AddComponent<ItemController>();
        player.AddComponent<LevelController>();
        PlayerAvatar avatar = player.AddComponent<PlayerAvatar>();
        weapons.unitAvatar = avatar;
        avatar.maxHp = 100;
        avatar.faction = "Player";
        manager.playerPrefab = player;

        Assert.True(SaveManager.Load("SLOT1"));
        manager.StartHost();
        EngineLoop.RunFrames(90, Frame);
        return manager;
    }

    [Fact]
    public void RestartKeepsTheDungeonManagerWhichBuildsTheNewLobbyWhereThePlayerRespawns()
    {
        BratavexNetworkManager manager = StartScene();
        DungeonManager dungeon = DungeonManager.Instance;
        List<string> oldFloors = dungeon.generatedFloors.Keys.ToList();

        manager.RestartGame(false);
        EngineLoop.RunFrames(90, Frame);

        Assert.Same(dungeon, DungeonManager.Instance);
        Assert.True(dungeon && dungeon.isServer);
        Assert.Equal(4, dungeon.generatedFloors.Count);
        Assert.DoesNotContain(dungeon.generatedFloors.Keys, oldFloors.Contains);
        PlayerAvatar avatar = Assert.Single(PlayerSpawner.MultiplayerList).PlayerAvatar;
        Assert.Equal("RabbitTown_Square", dungeon.generatedFloors[avatar.currentFloorGuid].name);
        Assert.Equal(new Vector3(3, 4, 0), avatar.transform.position);
    }

    [Fact]
    public void MidSavedRunRestoresItsGlobalItemStatTable()
    {
        StartScene();
        DungeonManager dungeon = DungeonManager.Instance;
        PlayerAvatar avatar = PlayerSpawner.MultiplayerList[0].PlayerAvatar;
        SaveManager.CurrentRun.SetBool("RunStarted", true);
        dungeon.BoundOnServer(12345, 0);
        string home = dungeon.generatedFloors.Values.First(floor => floor.name == "RabbitTown_Home").guid;
        dungeon.MoveFloor(avatar, home, "FLOORSTARTING", 0);
        EngineLoop.RunFrames(90, Frame);

        // The game starts again and resumes the slot's mid-saved run.
        EngineLoop.Reset();
        StartScene();
        Assert.NotSame(dungeon, DungeonManager.Instance);
        Assert.Equal("0", DungeonManager.Instance.GetGlobalItemStatValue(12345, "Bound"));
    }
}
