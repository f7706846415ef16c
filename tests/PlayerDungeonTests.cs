using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>G22, G20 and G21: the player spawns as host and stands on the generated lobby floor.</summary>
public class PlayerDungeonTests : EngineTest
{
    readonly PlayerInputController input;

    public PlayerDungeonTests()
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
        input = new GameObject("Input").AddComponent<PlayerInputController>();
        GameObject dungeon = new GameObject("DungeonManager");
        dungeon.AddComponent<NetworkIdentity>();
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
        avatar.maxMp = 50;
        avatar.faction = "Player";
        manager.playerPrefab = player;

        Assert.True(SaveManager.Load("SLOT1"));
        manager.StartHost();
    }

    [Fact]
    public void PlayerSpawnsWithHpAndMpAndMovesByInput()
    {
        PlayerAvatar avatar = PlayerSpawner.MultiplayerList[0].PlayerAvatar;
        Assert.True(avatar.isLocalPlayer);
        Assert.Same(avatar, GameCamera.Instance.Observer);
        Assert.Equal(100f, avatar.hp);
        Assert.Equal(50f, avatar.MP);

        EngineLoop.RunFrames(90, Frame);
        Vector3 start = avatar.transform.position;
        input.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(30, Frame);
        Assert.True(avatar.transform.position.x > start.x + 1f);
        Assert.Equal(start.y, avatar.transform.position.y, 3);
    }

    [Fact]
    public void LobbyStageIsBuiltAndTheAvatarStandsAtItsStart()
    {
        Assert.Equal("RabbitTown_Lobby", SaveManager.CurrentRun.GetString("StageName0", ""));
        Assert.Equal(4, SaveManager.CurrentRun.GetInt("FloorCount", 0));

        PlayerAvatar avatar = PlayerSpawner.MultiplayerList[0].PlayerAvatar;
        EngineLoop.RunFrames(90, Frame);
        FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        Assert.StartsWith("RabbitTown_Square", floor.name);
        Assert.Equal(new Vector3(3, 4, 0), avatar.transform.position);
    }
}
