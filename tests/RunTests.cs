/*
 * Plays whole runs through the booted game: leaving the lobby, mid-saving and resuming, moving
 * floor to floor on the world map, clearing battles, ending chapters, and checking stage layouts
 * built from a seed. The helpers act as a player. Interact stands the avatar just below a target
 * and taps interact, Talk keeps tapping and clicking OK until a message box opens and then answers
 * Yes, Answer clicks shown buttons by name, and WalkTo picks world-map floors toward a boss and
 * clears each battle on the way. Resume stops the host and chooses the profile again, so a test
 * can read what the run save kept.
 */
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Leaving the lobby starts the run on the race's first stage, whose floors lead to its mini-boss and the chapter's end; a seed always lays out the same map.</summary>
public class RunTests : EngineTest
{
    [Fact]
    public void WalkingOffTheLobbyLoadsTheFirstStageAndASecondStartResumesItWithTheGear()
    {
        // The game boots and the profile is chosen here rather than in a constructor, because each
        // fact sets up its own start.
        Program.Boot();
        PlayerAvatar avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        // The value set here for item id 12345 is read back at the end as the string "0" under
        // "Bound", so it has to survive the resume.
        DungeonManager.Instance.BoundOnServer(12345, 0);
        // the blacksmith's sword and the villager's charm
        Transform square = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform;
        Talk(avatar, square.Find("Blacksmith"));
        Talk(avatar, square.Find("Villager"));
        EngineLoop.RunFrames(60, Frame);
        // Single requires exactly one item in the inventory after both talks; after the resume the
        // sword is found in the weapon controller with entityId 1.
        NewItemOwnInstance charm = avatar.Inventory.inventoryMatrix.Values.Single();
        // The avatar is put at (3, 4), the lobby start point, and walked right for 150 frames off
        // the lobby's edge; the 240 idle frames that follow let the first stage load before the
        // checks.
        avatar.transform.position = new Vector3(3, 4);
        PlayerInputController.Instance.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(150, Frame);
        PlayerInputController.Instance.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrames(240, Frame);

        // The run save now names Tower1 as its second stage and marks the run as started.
        Assert.Equal("Tower1", SaveManager.CurrentRun.GetString("StageName1", ""));
        Assert.True(SaveManager.CurrentRun.GetBool("RunStarted", false));
        Assert.Equal("Tower1_Entrance", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        Assert.Equal(1, avatar.isInDungeon);
        // The floor guid and floor count are read before the resume, so the resumed run must
        // rebuild the same number of floors and put the avatar back on the same floor.
        string floor = avatar.currentFloorGuid;
        int floors = DungeonManager.Instance.generatedFloors.Count;

        // Resume replaces the avatar reference, because choosing the profile again spawns a new
        // avatar.
        avatar = Resume();
        Assert.Equal(floors, DungeonManager.Instance.generatedFloors.Count);
        Assert.Equal(floor, avatar.currentFloorGuid);
        Assert.Equal(1, avatar.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
        NewItemOwnInstance kept = avatar.Inventory.inventoryMatrix.Values.Single();
        // Comparing instance id, entity id and grid position together shows the charm comes back
        // as the same instance in the same slot, not as a new item.
        Assert.Equal((charm.InstanceID, charm.EntityID, charm.Position), (kept.InstanceID, kept.EntityID, kept.Position));
        Assert.NotNull(kept.Charm);
        Assert.Equal("0", DungeonManager.Instance.GetGlobalItemStatValue(12345, "Bound"));
    }

    [Fact]
    public void AResumedStartedRunIsInTheDungeonAgainSoThePauseMenuOffersGiveup()
    {
        // ToTower1 moves the party with RequestMoveStage and skips the lobby walk.
        ToTower1();

        PlayerAvatar avatar = Resume();
        UI_PausePanel pause = UIManager.Instance.GetElement<UI_PausePanel>();
        pause.Open();
        // After the resume, isInDungeon must be 1 again and the pause menu's giveup button must be
        // active.
        Assert.Equal((1, true), (avatar.isInDungeon, pause.giveupButton.activeSelf));
    }

    [Fact]
    public void AResumeKeepsTheSavedHpExactlyThoughTheHpCharmPutBackHeals()
    {
        PlayerAvatar avatar = ToTower1();
        avatar.Inventory.AddItemsWithGenerateInstanceID(1117, new[] { new ItemMetadata(-1, 1117, 1) });
        // Two frames let the added item take effect before the hp is set.
        EngineLoop.RunFrames(2, Frame);
        // The hp is set to 60 only after the item is in, so a heal from putting the charm back on
        // resume would move hp away from 60. The assertion expects exactly 60 hp with a max of
        // 110.
        avatar.SetHp(60);
        // the shop's portal: the floor it leads to mid-saves the run
        Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform.Find("ShopPortal"));

        avatar = Resume();
        Assert.Equal((60f, 110f), (avatar.hp, avatar.MaxHp));
    }

    [Fact]
    public void AResumeKeepsTheSapphiresTheSapphireDoorTook()
    {
        PlayerAvatar avatar = ToTower1();
        // Five sapphires are added to the run before the door is used.
        avatar.spawner.NetworksapphireInRun += 5;
        Transform entrance = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform;
        Interact(avatar, entrance.Find("Gate").Find("SapphireDoor"));
        Answer("Yes");
        // After the door and the Yes answer, 2 sapphires remain.
        Assert.Equal(2, avatar.localDataStorage.GetSapphire());
        Interact(avatar, entrance.Find("ShopPortal"));

        // The same 2 must be there after the resume, so the door's price was saved and is not
        // refunded.
        avatar = Resume();
        Assert.Equal(2, avatar.localDataStorage.GetSapphire());
    }

    [Fact]
    public void AResumeOffersTheLevelUpRewardNotYetTaken()
    {
        PlayerAvatar avatar = ToTower1();
        // Adding 100 exp opens the level-up reward panel, and it is left open.
        avatar.GetComponent<LevelController>().AddExp(100);
        // its reward panel left open, the shop's portal mid-saves the run
        Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform.Find("ShopPortal"));

        avatar = Resume();
        // Reward0 is clicked only after the resume; exactly one item must land in the inventory,
        // so the reward not yet taken came back.
        Answer("Reward0");
        Assert.Single(avatar.Inventory.inventoryMatrix);
    }

    [Fact]
    public void TheShopAndBackKeepTheEntrancesTreeSpent()
    {
        PlayerAvatar avatar = ToTower1();
        Transform entrance = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform;
        // Using the tree and choosing Star spends it before the party leaves for the shop.
        Interact(avatar, entrance.Find("MiracleTree"));
        Answer("Star");
        Interact(avatar, entrance.Find("ShopPortal"));
        // WayBack returns the party to the entrance, so the entrance floor is looked up again by
        // the avatar's floor guid.
        Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform.Find("WayBack"));

        // A second use of the tree must leave Star as the only miracle and must not open the
        // miracle panel again.
        Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform.Find("MiracleTree"));
        Assert.Equal(new[] { "Star" }, avatar.GetComponent<MiracleController>().miracles);
        Assert.False(UIManager.Instance.GetElement<UI_MiraclePanel>().IsOpened);
    }

    /// <summary>The host stops and the profile is chosen again, as a second start does: the mid-saved run resumes.</summary>
    static PlayerAvatar Resume()
    {
        // Stopping the host and running one frame lets the shutdown finish before ChooseProfile
        // starts a new host.
        NetworkManager.singleton.StopHost();
        EngineLoop.RunFrame(Frame);
        PlayerAvatar avatar = Program.ChooseProfile(1);
        // Ninety frames let the resumed floor load before the new avatar is returned.
        EngineLoop.RunFrames(90, Frame);
        return avatar;
    }

    /// <summary>
    /// Only living units of the "Monster" faction count; ToArray takes a snapshot, so units killed
    /// while the result is used do not change it.
    /// </summary>
    static UnitAvatar[] Enemies() => CombatManager.Instance.AllCreatures.Where(u => u.faction == "Monster" && !u.IsDead).ToArray();

    /// <summary>Clicks the named buttons that are shown, as a player answers the boxes that open.</summary>
    static void Answer(params string[] names)
    {
        // ToArray gathers the matching buttons before any click, so buttons that a click opens or
        // closes do not change which ones are clicked. Buttons that are not interactable or not
        // active in the hierarchy are skipped, and a name with no shown button does nothing.
        foreach (Button button in UIManager.Instance.GetComponentsInChildren<Button>().Where(b => names.Contains(b.name) && b.interactable && b.gameObject.activeInHierarchy).ToArray())
        {
            button.onClick.Invoke();
        }
    }

    /// <summary>The player walks up to target and presses interact.</summary>
    static void Interact(PlayerAvatar avatar, Component target)
    {
        // Half a unit below the target, so the avatar stands beside it; one frame lets the new
        // position take effect before the press.
        avatar.transform.position = target.transform.position + new Vector3(0, -0.5f);
        EngineLoop.RunFrame(Frame);
        // Press and release are set back to back, which is a single tap of interact.
        PlayerInputController.Instance.interactAction.Set(1f);
        PlayerInputController.Instance.interactAction.Set(0f);
        // The 120 frames let whatever the interaction opens or loads play out.
        EngineLoop.RunFrames(120, Frame);
    }

    /// <summary>The player talks to npc, pressing interact through its lines, and says yes to its offer.</summary>
    static void Talk(PlayerAvatar avatar, Component npc)
    {
        Interact(avatar, npc);
        // At most four rounds, stopping early once the message box holder is open. Each round
        // clicks OK on any box that is shown, taps interact to advance a line and waits 100
        // frames.
        for (int i = 0; i < 4 && !UIManager.Instance.GetElement<UI_MessageBoxHolder>().IsOpened; i++)
        {
            Answer("OK");
            PlayerInputController.Instance.interactAction.Set(1f);
            PlayerInputController.Instance.interactAction.Set(0f);
            EngineLoop.RunFrames(100, Frame);
        }
        // Yes accepts the offer; the 30 frames after it let the result apply.
        Answer("Yes");
        EngineLoop.RunFrames(30, Frame);
    }

    /// <summary>A profile past chapter 1 starts and takes the ferry: the second race's run begins at its gate.</summary>
    /// <summary>A new profile's party walks off the lobby onto Tower1's entrance.</summary>
    static PlayerAvatar ToTower1()
    {
        Program.Boot();
        PlayerAvatar avatar = Program.ChooseProfile(1);
        // Three hundred frames cover the stage change before the avatar is returned.
        avatar.RequestMoveStage("Tower1");
        EngineLoop.RunFrames(300, Frame);
        return avatar;
    }

    static PlayerAvatar ToSecondRace()
    {
        Program.Boot();
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        // With this switch set in the profile save, RestartGame(false, 1) starts the second race's
        // run. The avatar is taken from the camera's observer afterwards because the restart
        // spawns a new player.
        SaveManager.Current.SetBool("DestinySwitch_Chapter1Complete", true);
        ((BratavexNetworkManager)NetworkManager.singleton).RestartGame(false, 1);
        EngineLoop.RunFrames(90, Frame);
        return GameCamera.Instance.Observer;
    }

    /// <summary>From the world map open on floor, the party goes floor by floor, fighting each battle, to the boss's floor.</summary>
    static FloorGenerator WalkTo(PlayerAvatar avatar, FloorGenerator floor, FloorData boss)
    {
        // At most four steps, ending early once the current floor's server data is the boss floor.
        for (int step = 0; step < 4 && floor.DataOnServer != boss; step++)
        {
            // The world map: the boss's floor, else one that leads there, else any way on.
            UI_NewWorldMapPanel map = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
            Assert.True(map.IsOpened);
            // The candidates are map floors whose guid is in the current floor's connections. They
            // are ranked 0 for the boss, 1 for a floor that links to the boss and 2 for any other
            // floor. For example, if the current floor links to X and Y and only Y links to the
            // boss, Y is chosen.
            FloorData next = map.floors.Where(f => Array.IndexOf(map.CurrentFloor.connectionToOtherFloors, f.guid) >= 0)
                .OrderBy(f => f == boss ? 0 : f.connectionToOtherFloors.Contains(boss.guid) ? 1 : 2).First();
            map.MoveTo(next.guid);
            EngineLoop.RunFrames(240, Frame);
            // The floor is looked up again by the avatar's guid because the move changes which
            // generator the avatar is on.
            floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
            Assert.Same(next, floor.DataOnServer);
            // The battles are each BattleZone's spawner plus every standalone EnemySpawner; both
            // are cast to MonoBehaviour so the two sequences can be joined and their positions
            // read.
            foreach (MonoBehaviour battle in floor.GetComponentsInChildren<BattleZone>().Select(z => (MonoBehaviour)z.spawner).Concat(floor.GetComponentsInChildren<EnemySpawner>()))
            {
                avatar.transform.position = battle.transform.position;
                EngineLoop.RunFrames(60, Frame);
                Assert.NotEmpty(Enemies());
                // Up to 40 rounds while the avatar is in battle. Each round strikes every living
                // enemy for 9999, runs 60 frames and clicks any tutorial or reward button that
                // opened.
                for (int i = 0; i < 40 && avatar.IsInBattle; i++)
                {
                    foreach (UnitAvatar enemy in Enemies())
                    {
                        Strike(avatar, enemy, 9999);
                    }
                    EngineLoop.RunFrames(60, Frame);
                    // the first fight's tutorial box, a level's reward
                    Answer("Yes", "Reward0");
                }
            }
            // The stair is used only when the avatar is not yet on the boss floor; the layout test
            // asserts that a boss floor has no connections.
            if (floor.DataOnServer != boss)
            {
                Interact(avatar, floor.GetComponentInChildren<DungeonStair>());
            }
        }

        // Returns the last floor reached, which callers assert is the boss's floor.
        return floor;
    }

    [Fact]
    public void TheRunWalksFloorByFloorToTheMiniBossWhoseEndingRestartsTheGame()
    {
        Program.Boot();
        PlayerAvatar avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        // with the blacksmith's sword, whose shield does not stop the ending's fall
        Talk(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).transform.Find("Blacksmith"));
        Assert.True(avatar.GetComponent<WeaponControllerSimple>().currentWeapon);
        PlayerInputController.Instance.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(150, Frame);
        PlayerInputController.Instance.moveAction.Set(Vector2.zero);
        Answer("OK");
        Answer("OK");
        EngineLoop.RunFrames(240, Frame);
        // Single fails unless the generated stage has exactly one mini-boss floor.
        FloorData miniBoss = DungeonManager.Instance.generatedFloors.Values.Single(f => f.threatType == EFloorThreatType.MiniBoss);
        Assert.Equal("Tower1_MiniBoss", miniBoss.name);
        FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        // The quest board opens the world map that WalkTo expects to be open.
        Interact(avatar, floor.GetComponentInChildren<QuestSelectionBoard>());

        floor = WalkTo(avatar, floor, miniBoss);
        Assert.Same(miniBoss, floor.DataOnServer);
        // KillPlayer with a Yes kills the avatar and sets the Chapter1Clear switch, which is
        // checked together with the death.
        Interact(avatar, floor.GetComponentInChildren<KillPlayer>());
        Answer("Yes");
        Assert.True(avatar.IsDead && SwitchManager.GetDestinySwitch("Chapter1Clear"));
        Assert.True(UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened);
        // Leave on the game-over label restarts the game; 120 frames later the death count is 1
        // and a living observer stands in RabbitTown_Square.
        Answer("Leave");
        EngineLoop.RunFrames(120, Frame);
        Assert.Equal(1, SaveManager.Current.GetInt("DeathCount", 0));
        Assert.Equal("RabbitTown_Square", DungeonManager.Instance.generatedFloors[GameCamera.Instance.Observer.currentFloorGuid].name);
        Assert.False(GameCamera.Instance.Observer.IsDead);
    }

    [Fact]
    public void TheSecondRacesTownLeadsToItsEventsNotYetClearedAndToTheBossOnceEnoughAreCleared()
    {
        // a profile past chapter 1 takes the ferry (the race changes) and walks off the gate, armed with the starting sword
        PlayerAvatar avatar = ToSecondRace();
        // After the ferry the avatar holds the weapon with entityId 0, not the blacksmith's.
        Assert.Equal(0, avatar.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
        avatar.transform.position = new Vector3(3, 4);
        PlayerInputController.Instance.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(150, Frame);
        PlayerInputController.Instance.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrames(240, Frame);
        Answer("OK");
        FloorGenerator town = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        Assert.Equal("GrasslandTown_Square", town.DataOnServer.name);
        string townGuid = town.guid;
        // The last generated floor of the GrasslandTown stage is taken as the boss floor and must
        // be a mini-boss.
        FloorData boss = DungeonManager.Instance.generatedFloors.Values.Last(f => f.stageName == "GrasslandTown");
        Assert.Equal(EFloorThreatType.MiniBoss, boss.threatType);
        UI_NewWorldMapPanel map = UIManager.Instance.GetElement<UI_NewWorldMapPanel>();
        // Offered reads the town's connections from generatedFloors on each call, so it reflects
        // connections that change as events are cleared.
        FloorData[] Offered() => map.floors.Where(f => Array.IndexOf(DungeonManager.Instance.generatedFloors[townGuid].connectionToOtherFloors, f.guid) >= 0).ToArray();

        // the board's map offers the events not yet cleared; an event cleared leads to its reward floor, which leads back
        EngineLoop.RunFrames(330, Frame);
        for (int cleared = 0; cleared < 3; cleared++)
        {
            Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == townGuid).GetComponentInChildren<QuestSelectionBoard>());
            // Each cleared event removes one offer: 4 before any is cleared, then 3, then 2, and
            // the boss is absent from all of them.
            Assert.Equal(4 - cleared, Offered().Length);
            Assert.DoesNotContain(boss, Offered());
            // OrderBy on threatType takes the offered floor with the lowest enum value.
            FloorData field = Offered().OrderBy(f => f.threatType).First();
            map.MoveTo(field.guid);
            EngineLoop.RunFrames(240, Frame);
            FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
            // GetComponentInChildren(true) also finds an inactive stair; using it before the fight
            // leaves the avatar on the field floor, as the next assertion requires.
            Interact(avatar, floor.GetComponentInChildren<DungeonStair>(true));
            Assert.Equal(field.guid, avatar.currentFloorGuid);
            // Standing at the BattleZone starts its fight; the 60 frames let the enemies spawn.
            avatar.transform.position = floor.GetComponentInChildren<BattleZone>().transform.position;
            EngineLoop.RunFrames(60, Frame);
            // Up to 20 rounds while in battle, striking every living enemy and clicking Yes on any
            // box that opens.
            for (int i = 0; i < 20 && avatar.IsInBattle; i++)
            {
                foreach (UnitAvatar enemy in Enemies())
                {
                    Strike(avatar, enemy, 9999);
                }
                EngineLoop.RunFrames(60, Frame);
                Answer("Yes");
            }
            // The floor's quest objective must be complete before its stair is used.
            Assert.True(floor.isQuestObjectiveCompleted);
            Interact(avatar, floor.GetComponentInChildren<DungeonStair>());
            // The cleared field's stair leads to its first connection, the reward floor, whose
            // stair then leads back to the town.
            Assert.Equal(field.connectionToOtherFloors[0], avatar.currentFloorGuid);
            Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).GetComponentInChildren<DungeonStair>());
            Assert.Equal(townGuid, avatar.currentFloorGuid);
            EngineLoop.RunFrames(330, Frame);
        }
        // the run's save keeps the town's ways, so a resumed run's map offers the same
        Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(DungeonManager.Instance.generatedFloors[townGuid]), SaveManager.CurrentRun.GetString("Floor3", ""));
        // eventCountToClear (3) cleared: the last event and the boss
        Interact(avatar, FloorGenerator.FloorGenerators.Find(f => f.guid == townGuid).GetComponentInChildren<QuestSelectionBoard>());
        // With three events cleared, two floors are offered: the last event and the boss.
        Assert.Equal(2, Offered().Length);
        map.MoveTo(boss.guid);
        EngineLoop.RunFrames(240, Frame);
        Assert.Equal(boss.guid, avatar.currentFloorGuid);
        Assert.NotNull(FloorGenerator.FloorGenerators.Find(f => f.guid == boss.guid).GetComponentInChildren<BossSpawner>());
    }

    [Fact]
    public void Chapter3sStageLeadsFromTheSecondRacesGateOnceChapter2IsCompletedInTownToAskardsThirdChapter()
    {
        PlayerAvatar avatar = ToSecondRace();
        // the chapter's end beyond Askard's second arena clears chapter 2 and ends the run
        GameObject end = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Floors/Askard_Chapter2_Boss"), new Vector3(0, 2000), Quaternion.identity);
        // Connect gives the floor a FloorData with guid "End" before NetworkServer.Spawn.
        end.GetComponent<FloorGenerator>().Connect(new FloorData { guid = "End", name = "Askard_Chapter2_Boss" }, 7, 0, 0);
        NetworkServer.Spawn(end);
        // KillPlayer and Yes kill the avatar and set Chapter2Clear, which is checked together with
        // the death.
        Interact(avatar, end.GetComponentInChildren<KillPlayer>());
        Answer("Yes");
        Assert.True(avatar.IsDead && SwitchManager.GetDestinySwitch("Chapter2Clear"));
        Answer("Leave");
        EngineLoop.RunFrames(120, Frame);
        // Leave restarts the game, so the avatar is taken again from the camera's observer.
        avatar = GameCamera.Instance.Observer;
        // the gate's west edge: refused while chapter 2 is not completed in town, then (the elder's talk) the stage's entrance
        for (int completed = 0; completed < 2; completed++)
        {
            Assert.Equal("GrasslandTown_Gate", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
            if (completed == 1)
            {
                Talk(avatar, UnitAI_NewBasic.FindByName("NPC_Elder"));
                Assert.Equal(5, avatar.localDataStorage.mainQuestProgress);
                Assert.Equal("Chapter 3: The Deep Cave", UIManager.Instance.GetElement<UI_NewChapterNoti>().chapterNameText.text);
            }
            avatar.transform.position = new Vector3(3, 4);
            PlayerInputController.Instance.moveAction.Set(new Vector2(-1, 0));
            EngineLoop.RunFrames(120, Frame);
            PlayerInputController.Instance.moveAction.Set(Vector2.zero);
            EngineLoop.RunFrames(240, Frame);
        }
        FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        Assert.Equal("DeepCave_Entrance", floor.DataOnServer.name);
        // Single fails unless DeepCave has exactly one mini-boss floor.
        FloorData boss = DungeonManager.Instance.generatedFloors.Values.Single(f => f.stageName == "DeepCave" && f.threatType == EFloorThreatType.MiniBoss);
        Assert.Equal("Askard_Chapter3_Boss", boss.name);
        Interact(avatar, floor.GetComponentInChildren<QuestSelectionBoard>());
        floor = WalkTo(avatar, floor, boss);
        Assert.Same(boss, floor.DataOnServer);
        // The boss spawner on the reached floor names the chapter's boss.
        Assert.Equal("Boss_Askard_Chapter3", floor.GetComponentInChildren<BossSpawner>().bossSocialID.name);
    }

    [Fact]
    public void TheSameSeedLaysOutTheSameMapWithNewGuids()
    {
        Program.Boot();
        SaveManager.Load("SLOT1");
        foreach (StageEntity stage in new[] { RaceDatabase.FindById(0).stages[0], RaceDatabase.FindById(1).stages[0] })
        {
            // Both calls use seed 42 and the same arguments, so any difference in layout comes
            // from the generator itself.
            FloorData[] first = stage.GenerateStage(DungeonManager.Instance, 42, 1, true, true, false, "", 0);
            FloorData[] second = stage.GenerateStage(DungeonManager.Instance, 42, 1, true, true, false, "", 0);

            Assert.Equal(first.Select(f => f.name), second.Select(f => f.name));
            Assert.Equal(first.Select(f => f.threatType), second.Select(f => f.threatType));
            // Links turns each floor's connections into indices into its own array, so two maps
            // compare even though their guids differ. For example, A linking to B and C, B and C
            // linking to D, and D linking to nothing gives "1,2|3|3|".
            Assert.Equal(Links(first), Links(second));
            // No guid appears in both results, so each generation makes fresh guids.
            Assert.Empty(first.Select(f => f.guid).Intersect(second.Select(f => f.guid)));
        }
    }

    /// <summary>The map's links as indices into the floor list.</summary>
    static string Links(FloorData[] floors) =>
        string.Join("|", floors.Select(f => string.Join(",", f.connectionToOtherFloors.Select(guid => System.Array.FindIndex(floors, g => g.guid == guid)))));

    [Fact]
    public void EachSideOfTheTowersTheLibrarysAndTheDeepCavesWaysEndsAtABossFloorWhoseChapterEndClosesTheRunAsDoTheSecondTownsBosses()
    {
        Program.Boot();
        SaveManager.Load("SLOT1");
        // Twenty seeds, each over three stages: race 0's main and side stage and race 1's side
        // stage.
        for (int seed = 0; seed < 20; seed++)
        {
            foreach ((RaceEntity race, StageEntity stage) in new[] { (RaceDatabase.FindById(0), RaceDatabase.FindById(0).stages[0]), (RaceDatabase.FindById(0), RaceDatabase.FindById(0).sideStages[0]), (RaceDatabase.FindById(1), RaceDatabase.FindById(1).sideStages[0]) })
            {
                // The race's enhancedDisturbance is passed through, so each stage is built as in
                // that race's run.
                FloorData[] floors = stage.GenerateStage(DungeonManager.Instance, seed, 1, true, true, race.enhancedDisturbance, "", 0);
                FloorData boss = floors.Single(f => f.threatType == EFloorThreatType.MiniBoss);
                // The boss floor's prefab, loaded from Resources by the floor's name, must hold a
                // BossSpawner and a KillPlayer; GetComponentInChildren(true) finds them even when
                // they are inactive.
                Assert.NotNull(Resources.Load<GameObject>("Floors/" + boss.name).GetComponentInChildren<BossSpawner>(true));
                Assert.NotNull(Resources.Load<GameObject>("Floors/" + boss.name).GetComponentInChildren<KillPlayer>(true));
                // A boss floor has no connections.
                Assert.Empty(boss.connectionToOtherFloors);
                // every floor of the step before it leads there, and no other way ends
                Assert.All(floors.Where(f => f != boss && f.nodeProgress >= 0), f => Assert.NotEmpty(f.connectionToOtherFloors));
                // Every floor one step before the boss links to the boss alone.
                Assert.All(floors.Where(f => f.nodeProgress == boss.nodeProgress - 1), f => Assert.Equal(new[] { boss.guid }, f.connectionToOtherFloors));
            }
        }
        // the second race's town draws its boss at random, and each of them closes chapter 2
        foreach (FloorGenerator boss in ((StageEntity_GrasslandTown)RaceDatabase.FindById(1).stages[0]).bossFloors)
        {
            // Each boss floor listed by the town stage ends chapter 2 through its KillPlayer's
            // clearDestinySwitch.
            Assert.Equal("Chapter2Clear", boss.GetComponentInChildren<KillPlayer>(true).clearDestinySwitch);
        }
    }
}
