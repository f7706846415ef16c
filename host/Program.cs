// The start: does the engine's part of the first scene in code (its objects, the assets the code
// loads by path), goes the way a player goes from the title (a save profile is chosen, the host
// starts, the player spawns), runs frames through the engine stand-in and prints what happens.
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float Frame = 1f / 60f;

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 90;
        int slot = args.Length > 1 ? int.Parse(args[1]) : 1;

        RegisterPrefabs();
        GameObject loaderObject = new GameObject("GameDataLoader");
        loaderObject.AddComponent<GameDataLoader>();
        PrintLoaded();

        // A second loader in the scene destroys itself and tears nothing down.
        GameObject secondLoader = new GameObject("GameDataLoader (2)");
        secondLoader.AddComponent<GameDataLoader>();

        UI_SaveProfilePanel title = BuildTitleScene();
        EngineLoop.RunFrame(Frame);
        Console.WriteLine($"Second loader alive after a frame: {secondLoader != null}");

        title.Open();
        for (int i = 0; i < title.buttons.Length; i++)
        {
            string text = title.buttons[i].profileInfoText.text;
            Console.WriteLine($"Profile {title.buttons[i].slotName}: {(text.Length == 0 ? "(empty)" : text.Replace("\n", " | "))}");
        }
        UI_SaveProfileButton chosen = title.buttons[Mathf.Clamp(slot, 1, title.buttons.Length) - 1];
        Console.WriteLine($"Choosing {chosen.slotName} (saved before: {SaveData.Exists(chosen.slotName)})");
        chosen.SelectProfile();
        SaveManager.Save();
        Console.WriteLine($"Host started: {NetworkServer.active}; race {SaveManager.CurrentRun.GetInt("CurrentGame", -1)}, seed {SaveManager.CurrentRun.GetInt("Seed", 0)}");
        foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
        {
            Console.WriteLine($"Player {player.currentPlayerIdx} spawned (netId {player.netId}, host {player.isHost}, local {player.isLocalPlayer}), sapphire {player.LocalDataStorage.GetSapphire()}");
        }

        DungeonManager dungeon = DungeonManager.Instance;
        Console.WriteLine($"Dungeon loaded: stage {SaveManager.CurrentRun.GetString("StageName0", "?")}, {SaveManager.CurrentRun.GetInt("FloorCount", 0)} floors");
        PlayerAvatar avatar = GameCamera.Instance.Observer;
        Console.WriteLine($"Avatar: HP {avatar.hp}/{avatar.MaxHp}, MP {avatar.MP}/{avatar.MaxMp}, costume {avatar.currentCostume}");

        EngineLoop.RunFrames(frames, Frame);
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.00} s); avatar on floor {FloorName(avatar.currentFloorGuid)} at {avatar.transform.position}");
        input.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(60, Frame);
        input.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrame(Frame);
        Console.WriteLine($"Moved right for a second: avatar at {avatar.transform.position}");

        ((BratavexNetworkManager)NetworkManager.singleton).requestSelfLeave = true;
        NetworkManager.singleton.StopHost();
        UnityEngine.Object.Destroy(loaderObject);
        EngineLoop.RunFrame(Frame);
        Console.WriteLine($"Host stopped: {!NetworkServer.active}; loader destroyed, pools torn down: {SpriteFx.Pool == null && Bullet.Pool == null}, items left: {ItemDatabase.Count}");
        return 0;
    }

    /// <summary>The title scene: options, the network manager with the player prefab, and the UI root.</summary>
    static UI_SaveProfilePanel BuildTitleScene()
    {
        new GameObject("Options").AddComponent<OptionsBinding>();

        BratavexNetworkManager manager = new GameObject("NetworkManager").AddComponent<BratavexNetworkManager>();
        manager.authenticator = manager.gameObject.AddComponent<BratavexNetworkAuthenticator>();
        manager.spawnPrefabs.AddRange(floorPrefabs);
        manager.playerPrefab = PlayerPrefab();

        GameObject cameraObject = new GameObject("GameCamera");
        GameCamera gameCamera = cameraObject.AddComponent<GameCamera>();
        gameCamera.targetTracker = cameraObject.AddComponent<CameraTargetTracker>();
        gameCamera.glitch = cameraObject.AddComponent<CameraGlitch>();
        gameCamera.radialDistortion = cameraObject.AddComponent<RadialDistortion>();
        gameCamera.sunAndMoon = cameraObject.AddComponent<SunAndMoon>();
        gameCamera.sunAndMoon.dayCycle = cameraObject.AddComponent<DayCycle>();
        new GameObject("CombatManager").AddComponent<CombatManager>();
        input = new GameObject("Input").AddComponent<PlayerInputController>();

        // A networked scene object: the network manager spawns it when the server starts.
        GameObject dungeonObject = new GameObject("DungeonManager");
        dungeonObject.AddComponent<NetworkIdentity>();
        dungeonObject.AddComponent<DungeonManager>();

        GameObject root = new GameObject("UI");
        root.AddComponent<UIManager>();
        Child(root, "SystemMessage").AddComponent<UI_SystemMessage>();
        Child(root, "GameLog").AddComponent<GameLogWriter>();
        GameObject box = Child(root, "MessageBox");
        box.AddComponent<UI_MessageBox_YesNo_Negative>().messageText = box.AddComponent<TextMeshProUGUI>();
        box.SetActive(false);

        UI_SaveProfilePanel panel = Child(root, "SaveProfilePanel").AddComponent<UI_SaveProfilePanel>();
        panel.titleLobby = Child(root, "TitleLobby").AddComponent<UI_TitleLobby>();
        for (int i = 0; i < panel.buttons.Length; i++)
        {
            UI_SaveProfileButton button = Child(panel.gameObject, "Slot" + (i + 1)).AddComponent<UI_SaveProfileButton>();
            button.slotName = "SLOT" + (i + 1);
            button.profileInfoText = button.gameObject.AddComponent<TextMeshProUGUI>();
            button.selectedImage = Child(button.gameObject, "Selected").AddComponent<Image>();
            button.deleteButton = Child(button.gameObject, "Delete");
            button.parentPanel = panel;
            panel.buttons[i] = button;
        }
        return panel;
    }

    static string FloorName(string guid)
    {
        foreach (FloorGenerator floor in FloorGenerator.FloorGenerators)
        {
            if (floor.guid == guid) return floor.name;
        }
        return "(none)";
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static PlayerInputController input;
    static readonly List<GameObject> floorPrefabs = new List<GameObject>();

    /// <summary>The player prefab: the spawner, its data and the avatar with its parts on one object.</summary>
    static GameObject PlayerPrefab()
    {
        GameObject aim = PrefabObject("Aim");
        aim.AddComponent<NetworkIdentity>();
        aim.AddComponent<NetworkTransformReliable>();
        GameObject player = PrefabObject("Player");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<PlayerSpawner>();
        player.AddComponent<PlayerLocalDataStorage>();
        player.AddComponent<CircleCollider2D>();
        player.AddComponent<TopdownRigidbody>();
        TopdownActor actor = player.AddComponent<TopdownActor>();
        actor.bodyWrapper = Child(player, "BodyWrapper").transform;
        actor.body = Child(actor.bodyWrapper.gameObject, "Body").transform;
        player.AddComponent<GridInventory>();
        WeaponControllerSimple weapons = player.AddComponent<WeaponControllerSimple>();
        weapons.shoulder = Child(player, "Shoulder").AddComponent<WeaponShoulder>();
        weapons.subShoulder = Child(player, "SubShoulder").AddComponent<WeaponShoulder>();
        weapons.magicShoulder = Child(player, "MagicShoulder").AddComponent<WeaponShoulder>();
        player.AddComponent<SkillController>();
        player.AddComponent<ItemController>();
        player.AddComponent<FarmAbilityController>();
        player.AddComponent<ConversationListenBehaviour>();
        player.AddComponent<LevelController>();
        PlayerAvatar avatar = player.AddComponent<PlayerAvatar>();
        avatar.aimPrefab = aim;
        weapons.unitAvatar = avatar;
        avatar.maxHp = 100;
        avatar.maxMp = 50;
        avatar.faction = "Player";
        return player;
    }

    /// <summary>The prefabs the loader's pools and databases load by path.</summary>
    static void RegisterPrefabs()
    {
        GameObject skin = PrefabObject("PinkRabbit_Default");
        skin.AddComponent<SpriteRenderer>();
        skin.AddComponent<Animator2D_Basic>();
        skin.AddComponent<PlayerAvatarCostume>().hitbox = Child(skin, "Hitbox").AddComponent<Hitbox>();
        Resources.Register("Costume/PinkRabbit_Default", skin);
        foreach (string floor in new[] { "RabbitTown_Square", "RabbitTown_Home", "MultiZone", "RabbitTown_Memory" })
        {
            GameObject floorPrefab = PrefabObject(floor);
            floorPrefab.AddComponent<NetworkIdentity>();
            floorPrefab.AddComponent<FloorGenerator>().isSafeFloor = true;
            GameObject start = Child(floorPrefab, "FLOORSTARTING");
            start.transform.localPosition = new Vector3(3, 4, 0);
            start.AddComponent<AreaSpawnPointProp>();
            Resources.Register("Floors/" + floor, floorPrefab);
            floorPrefabs.Add(floorPrefab);
        }
        Resources.Register("FXSilhouette/SilhouetteFx", Prefab<SilhouetteFx>("SilhouetteFx"));
        Resources.Register("FanaticFlame/FanaticFlame", Prefab<FanaticFlame>("FanaticFlame"));
        Resources.Register("Scroll", Prefab<Scroll>("Scroll"));
        Resources.Register("FX/EmptyFx", Prefab<SpriteFx>("EmptyFx"));
        Resources.Register("Bullet/Bullet", Prefab<Bullet>("Bullet"));
        Resources.Register("MeleeCollision/MeleeCollision", Prefab<MeleeCollision>("MeleeCollision"));
    }

    static GameObject prefabHolder;

    /// <summary>A prefab as a scene holds it: under an inactive holder, so it never wakes.</summary>
    static GameObject PrefabObject(string name)
    {
        if (prefabHolder == null)
        {
            prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
        }
        GameObject prefab = new GameObject(name);
        prefab.transform.SetParent(prefabHolder.transform, false);
        return prefab;
    }

    static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject prefab = PrefabObject(name);
        if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T))) prefab.AddComponent<NetworkIdentity>();
        prefab.AddComponent<T>();
        return prefab;
    }

    static void PrintLoaded()
    {
        Console.WriteLine("Databases loaded:");
        Print("Race", RaceDatabase.Count); Print("Quest", QuestDatabase.Count); Print("Faction", FactionDatabase.Count);
        Print("Unit", UnitDatabase.Count); Print("FarmAbility", FarmAbilityDatabase.Count); Print("Miracle", MiracleDatabase.Count);
        Print("ActiveSkill", ActiveSkillDatabase.Count); Print("WeaponSkill", WeaponSkillDatabase.Count); Print("Status", StatusDatabase.Count);
        Print("Costume", CostumeDatabase.Count); Print("Weapon", WeaponDatabase.Count); Print("Keyword", KeywordDatabase.Count);
        Print("Item", ItemDatabase.Count); Print("Prop", PropDatabase.Count); Print("Tile", TileDatabase.Count);
        Print("StatusEffect", StatusEffectDatabase.Count); Print("SocialID", SocialIDDatabase.Count); Print("AvatarSpawn", AvatarSpawnDatabase.Count);
        Print("TreeShopItem", TreeShopItemDatabase.Count); Print("UIMinimapElementImage", UIMinimapElementImageDatabase.Count);
        Print("Switch", SwitchDatabase.Count); Print("Key", KeyDatabase.Count); Print("EffectHUD", EffectHUDDatabase.Count);
        Print("Passive", PassiveDatabase.Count); Print("HardMode", HardModeDatebase.Count); Print("Lore", LoreDatabase.Count);
        Console.WriteLine($"Pools made: SilhouetteFx={SilhouetteFx.Pool != null} FanaticFlame={FanaticFlame.Pool != null} Scroll={Scroll.Pool != null} "
            + $"ActiveSkill={ActiveSkill.Pool != null} Bullet={Bullet.Pool != null} MeleeCollision={MeleeCollision.Pool != null} "
            + $"SpriteFx={SpriteFx.Pool != null} FireSpark={FireSpark.Pool != null} ParticleFx={ParticleFx.Pool != null}");
    }

    static void Print(string name, int count) => Console.WriteLine($"  {name,-22}{count,4} entries");
}
