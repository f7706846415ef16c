/*
 * Boots the game, picks profile 1 and runs 90 frames to settle the start, then checks portals,
 * rifts, event floors, miracles and the chapter-1 story steps. Floor instantiates a floor prefab
 * at (0, 2000), connects it to a FloorData named after the prefab, spawns it on the server and
 * requests generation. Interact moves the player just below a target, taps the interact action and
 * runs 120 frames so a move or panel can finish. Current finds the player's floor by its guid
 * among all floor generators.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Portals and rifts, the miracle choice, the chapter-1 ending, on the floors the start builds.</summary>
public class TravelTests : EngineTest
{
    readonly PlayerAvatar avatar;

    public TravelTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        // These 90 frames let the start build the square and place the player before any test
        // reads the current floor.
        EngineLoop.RunFrames(90, Frame);
    }

    /// <summary>The floor prefab spawned as DungeonManager.FloorAlloc does, with that many hidden rooms.</summary>
    static FloorGenerator Floor(string name, int hiddenRooms = 0, EFloorMainEventType mainEvent = EFloorMainEventType.Unknown, bool anvilFirst = false)
    {
        GameObject go = Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(0, 2000), Quaternion.identity);
        FloorGenerator floor = go.GetComponent<FloorGenerator>();
        // The guid and the name are both the prefab name, so Current and the name lookups find the
        // floor by it. The stage is Tower1 and the last three arguments are the same for every
        // floor built here.
        floor.Connect(new FloorData { guid = name, name = name, stageName = "Tower1", hiddenRoomCount = hiddenRooms, mainEventType = mainEvent, isAnvilFirstReward = anvilFirst }, 7, 0, 0);
        NetworkServer.Spawn(go);
        // This only requests generation, and most callers run a frame before they look for what
        // generation places.
        floor.NetworkrequestGeneration = true;
        return floor;
    }

    /// <summary>The player walks up to target and presses interact.</summary>
    void Interact(Component target)
    {
        // The player stands half a unit below the target. One frame lets the new position register
        // before the press.
        avatar.transform.position = target.transform.position + new Vector3(0, -0.5f);
        EngineLoop.RunFrame(Frame);
        PlayerInputController.Instance.interactAction.Set(1f);
        // Setting 1 and then 0 straight away gives a single press and release, and the 120 frames
        // after it let a floor move or a panel finish.
        PlayerInputController.Instance.interactAction.Set(0f);
        EngineLoop.RunFrames(120, Frame);
    }

    static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

    static FloorGenerator Current(PlayerAvatar avatar) => FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);

    [Fact]
    public void PortalMovesThePlayerToItsFloorOnceItsSwitchIsOn()
    {
        PortalToAnotherFloor door = Current(avatar).GetComponentsInChildren<PortalToAnotherFloor>().First(p => p.floorName == "RabbitTown_Home");
        // The portal gets a switch key, so it refuses until that switch is on and the first
        // interact leaves the player on the square.
        door.switchKey = "HomeDoorOpen";
        Interact(door);
        Assert.Equal("RabbitTown_Square", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);

        SwitchManager.SetSwitch("HomeDoorOpen", true);
        Interact(door);
        Assert.Equal("RabbitTown_Home", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        // After the move the player stands exactly on the FLOORSTARTING spawn point of the new
        // floor.
        Assert.Equal(Current(avatar).FindSpawnPoint("FLOORSTARTING").SpawnPoint, avatar.transform.position);
    }

    [Fact]
    public void MemorysWayBackPlaysItsSceneThenLeadsToTheSquare()
    {
        DungeonManager.Instance.MoveFloor(avatar, DungeonManager.Instance.FindFloorByName("RabbitTown_Memory").guid, "FLOORSTARTING", 0, true, true, false, false);
        // These 200 frames let the move to the memory floor finish before its portal is used.
        EngineLoop.RunFrames(200, Frame);
        Interact(Current(avatar).GetComponentInChildren<PortalToAnotherFloor_FirstDeath>());
        // Right after the interact the player is still on the memory floor while its scene plays.
        // Only after 240 more frames does the square take over, and the destiny switch is set so
        // the scene is disabled afterwards.
        Assert.Equal("RabbitTown_Memory", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        EngineLoop.RunFrames(240, Frame);
        Assert.Equal("RabbitTown_Square", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        Assert.True(SwitchManager.GetDestinySwitch("DisableFirstDeathScene"));
    }

    [Fact]
    public void HiddenRiftOpensOnlyAfterItBreaksAndLeadsIntoTheRoom()
    {
        FloorGenerator floor = Floor("Tower1_Battle1", 1);
        BreakableProp_HiddenPortal[] rifts = floor.GetComponentsInChildren<BreakableProp_HiddenPortal>();
        // One hidden room is requested. The rift broken here leads from origin to target, and the
        // room's position is the exit of the other rift.
        BreakableProp_HiddenPortal rift = rifts.First(r => r.PassageDir == HiddenPortalSide.FromOriginToTarget);
        Assert.False(rift.interactable.gameObject.activeSelf);

        for (int i = 0; i < 3; i++)
        {
            // Three hits of 500 damage break the rift, and before that its interactable stays
            // inactive.
            rift.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", rift.transform.position, -1, 500, EDamageType.Normal, EDamageFromType.DirectAttack));
        }
        Assert.True(rift.IsBroken && rift.interactable.gameObject.activeSelf);

        Interact(rift.interactable);
        Vector2 room = rifts.First(r => r != rift).GetExitPosition();
        Assert.Equal(room, (Vector2)avatar.transform.position);
    }

    [Theory]
    [InlineData("Tower1_Anvil")]
    [InlineData("Tower1_Battle1")]
    [InlineData("Tower1_HardBattle1")]
    public void AnAnvilEventsFloorCarriesTheAnvilAndItsWayOn(string name)
    {
        // A weapon is equipped in slot 0 before the anvil is used; the reward-floor test does the
        // same.
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(true, 0);
        FloorGenerator floor = Floor(name, 0, EFloorMainEventType.Anvil);
        EngineLoop.RunFrame(Frame);
        Interact(floor.GetComponentInChildren<Anvil>());
        Assert.True(UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>().IsOpened);
        // Passing true includes inactive children, so a stair that is placed but not shown still
        // counts.
        Assert.NotNull(floor.GetComponentInChildren<DungeonStair>(true));
    }

    [Theory]
    [InlineData("Grassland_Camp", EFloorMainEventType.Anvil)]
    [InlineData("GrasslandTown_Reward1", EFloorMainEventType.EXP)]
    [InlineData("GrasslandTown_Reward1", EFloorMainEventType.HP)]
    [InlineData("GrasslandTown_Reward2", EFloorMainEventType.MaxHP)]
    [InlineData("GrasslandTown_Reward2", EFloorMainEventType.Money)]
    [InlineData("GrasslandTown_Reward2", EFloorMainEventType.Charm)]
    public void TheSecondRacesRewardFloorsGiveTheRewardTheirEventNames(string name, EFloorMainEventType type)
    {
        // the Bandits' camp (anvil first) holds its anvil before the battle, the other events' reward floors theirs
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(true, 0);
        // HP is lowered to 40 so an HP reward can be seen raising it. Max HP is read before the
        // floor is built so a MaxHP reward shows as an increase.
        avatar.Networkhp = 40;
        LevelController level = avatar.GetComponent<LevelController>();
        float maxHp = avatar.MaxHp;
        FloorGenerator floor = Floor(name, 0, type, true);
        EngineLoop.RunFrame(Frame);
        Interact(floor.GetComponentInChildren<NodeBasedRewardSpawner>());

        if (type == EFloorMainEventType.Charm)
        {
            // A Charm reward opens the Sephirite panel. Its first card is clicked, and a frame
            // passes before the inventory is checked.
            UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().content.GetComponentsInChildren<UI_SephiriteRewardElement>()[0].GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrame(Frame);
        }
        // Each event type has its own evidence. EXP passes if exp rose or a level was gained, and
        // the default case, Charm, expects at least one item in the inventory.
        Assert.True(type switch
        {
            EFloorMainEventType.Anvil => UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>().IsOpened,
            EFloorMainEventType.EXP => level.exp > 0 || level.currentLevel > 1,
            EFloorMainEventType.HP => avatar.hp > 40,
            EFloorMainEventType.MaxHP => avatar.MaxHp > maxHp,
            EFloorMainEventType.Money => avatar.Money > 0,
            _ => avatar.Inventory.inventoryMatrix.Count > 0,
        });
    }

    [Fact]
    public void MiracleOrbsAndTheTreeGiveOneMiracleEach()
    {
        FloorGenerator altar = Floor("Tower1_Miracle");
        EngineLoop.RunFrame(Frame);
        MiracleOrb[] orbs = altar.GetComponentsInChildren<MiracleOrb>();
        // The altar holds three orbs. Taking one gives exactly one miracle and deactivates all
        // three.
        Assert.Equal(3, orbs.Length);
        Interact(orbs[0]);
        MiracleController miracles = avatar.GetComponent<MiracleController>();
        Assert.Single(miracles.miracles);
        Assert.All(orbs, orb => Assert.False(orb.gameObject.activeSelf));

        MiracleSelector2 tree = Floor("Tower1_Entrance").GetComponentInChildren<MiracleSelector2>();
        Interact(tree.interactable);
        UI_MiraclePanel panel = UIManager.Instance.GetElement<UI_MiraclePanel>();
        Assert.True(panel.IsOpened);
        // The id of the first offered miracle is also the name of its button, which is what Click
        // looks for.
        string chosen = panel.Offered[0].id;
        Click(chosen);
        Assert.Equal(2, miracles.miracles.Count);
        Assert.Equal(chosen, miracles.miracles[1]);
        Assert.False(panel.IsOpened);
        // A second talk leaves the panel shut, so the tree gives only one miracle.
        Interact(tree.interactable);
        Assert.False(panel.IsOpened);
    }

    [Fact]
    public void ChapterEndAsksThenClearsTheChapterAndKillsThePlayers()
    {
        KillPlayer end = Floor("Tower1_MiniBoss").GetComponentInChildren<KillPlayer>();
        EngineLoop.RunFrame(Frame);
        Interact(end);
        // The tuple checks both values at once: the player is still alive while the question is
        // open.
        Assert.Equal((false, "The tower ends here for now. Step into the dark and close the chapter?"), (avatar.IsDead, UIManager.Instance.GetElement<UI_MessageBoxHolder>().titleText.text));
        Click("Yes");
        Assert.True(SwitchManager.GetDestinySwitch("Chapter1Clear"));
        Assert.True(avatar.IsDead);
    }

    [Fact]
    public void TheTreeStandsOnceChapter1IsClearedAndItsTalkBeginsChapter2IsSavedAndOpensTheLibrary()
    {
        StageBoundary library = Current(avatar).GetComponentsInChildren<StageBoundary>().Single(b => b.stageName == "Library");
        // Before Chapter1Clear no unit named NPC_Tree exists.
        Assert.Null(UnitAI_NewBasic.FindByName("NPC_Tree"));
        avatar.transform.position = library.transform.position;
        EngineLoop.RunFrames(120, Frame);
        Assert.Equal("RabbitTown_Square", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        // Walking onto the Library boundary before the chapter is cleared keeps the player on the
        // square and shows this system message.
        Assert.Equal("Your quest progress does not match: this way is not open yet.", UIManager.Instance.GetElement<UI_SystemMessage>().Message);

        SwitchManager.SetDestinySwitch("Chapter1Clear", true);
        // Progress is recomputed from the new switch, and a new RabbitTown_Square is built so the
        // tree can stand on it.
        avatar.localDataStorage.UpdateMainQuestProgress();
        Floor("RabbitTown_Square");
        EngineLoop.RunFrame(Frame);
        Interact(UnitAI_NewBasic.FindByName("NPC_Tree"));
        Click("Yes");
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(3, avatar.localDataStorage.mainQuestProgress);
        // chapter 2 begins: its notice shows the chapter's name
        Assert.True(UIManager.Instance.GetElement<UI_NewChapterNoti>().IsOpened);
        Assert.Equal("Chapter 2: Beyond the Tower", UIManager.Instance.GetElement<UI_NewChapterNoti>().chapterNameText.text);
        // the talk saved the profile: the slot's file holds the chapter's completion
        Assert.True(SaveManager.Load("SLOT1") && SaveManager.Current.GetBool("DestinySwitch_Chapter1Complete"));

        // With chapter 2 begun, the same boundary now leads on, and 300 frames cover the move to
        // the library's entrance floor.
        avatar.transform.position = library.transform.position;
        EngineLoop.RunFrames(300, Frame);
        Assert.Equal("Library_Entrance", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
    }

    [Fact]
    public void AnOpenSideStoryQuestOffersItsStageAtTheExitAndTheChoiceLoadsIt()
    {
        // a profile at the story's last step (progress 11) whose open quest, Chapter1_2, has the Library as its side story
        foreach (string key in new[] { "DestinySwitch_Chapter3Begin", "DestinySwitch_DeepCave_Hero_Meet_3", "DestinySwitch_DeepCave_Hero_Meet_3_TreeTalk",
                     "MainQuestNode_Prologue_1_Cleared", "MainQuestNode_Chapter1_1_Cleared" })
        {
            // These keys go into the current save data and are taken into account when progress is
            // recomputed below.
            SaveManager.Current.SetBool(key, true);
        }
        avatar.localDataStorage.UpdateMainQuestProgress();
        avatar.transform.position = Current(avatar).GetComponentsInChildren<StageBoundary>().Single(b => b.stageName == "Library").transform.position;
        EngineLoop.RunFrames(60, Frame);
        // Sixty frames on the boundary open the side-stage panel, and the player is not moved off
        // the square.
        UI_SideStageSelectionPanel panel = UIManager.Instance.GetElement<UI_SideStageSelectionPanel>();
        Assert.True(panel.IsOpened);
        Assert.Equal("RabbitTown_Square", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);

        // The button for the stage is found by its name, Library.
        Click("Library");
        EngineLoop.RunFrames(300, Frame);
        Assert.False(panel.IsOpened);
        Assert.Equal("Library_Entrance", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        // the party moved once: the exit it still stood on asked no more
        Assert.Equal(6, DungeonManager.Instance.dungeonEnvironment["PocketDimensionPercent"]);
    }
}
