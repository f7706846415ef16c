/*
 * Each class boots the game and picks profile 1, then drives UI panels either directly or through
 * input actions, with engine frames run between steps. The pause, passive-point, chapter-notice
 * and option tests read values from UI root elements and from the save and options stores. The
 * inventory tests move items through cells named by coordinates, the drop zone and the temporary
 * inventory, and also cover Sephirite cards, the test-mode item box and a shop safe. The remaining
 * tests set the sample-build flag between boot and profile choice, and join and kick a second user
 * in the host's Steam lobby.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The pause menu, the talent panel and the option widgets of the UI root the start builds.</summary>
public class UITests : EngineTest
{
    PlayerAvatar avatar;

    public UITests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        // Ten frames after the profile is chosen let the player and panels settle before a test
        // acts.
        EngineLoop.RunFrames(10, Frame);
    }

    static T Element<T>() where T : Component => UIManager.Instance.GetElement<T>();

    /// <summary>
    /// A press is one frame with the action at 1, followed by a release that runs no frame, so the
    /// release is seen on the next step's frame.
    /// </summary>
    static void Press(UnityEngine.InputSystem.InputAction action)
    {
        action.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        action.Set(0f);
    }

    [Fact]
    public void PauseStopsTimeAndGivingUpKillsThePlayerAfterConfirmation()
    {
        Press(PlayerInputController.Instance.pauseAction);
        UI_PausePanel pause = Element<UI_PausePanel>();
        Assert.True(pause.IsOpened);
        // Opening pause sets the time scale to 0. Confirming the give-up closes the panel and sets
        // it back to 1.
        Assert.Equal(0f, Time.timeScale);

        pause.Giveup();
        UI_MessageBoxHolder box = Element<UI_MessageBoxHolder>();
        Assert.Equal((true, "Give up the run? Every player falls."), (box.IsOpened, box.titleText.text));
        // The player stays alive while the confirmation box is waiting.
        Assert.False(avatar.IsDead);
        box.Yes();
        Assert.True(avatar.IsDead);
        Assert.False(pause.IsOpened);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void QuitInThePauseMenuEndsTheStartsCommands()
    {
        // Of the three commands, the reader is left holding only the status line, so reading stops
        // at Quit.
        System.IO.StringReader commands = new System.IO.StringReader("press Pause\nclick Quit\nstatus\n");
        Program.ReadCommands(commands, avatar);
        Assert.Equal("status", commands.ReadToEnd().Trim());
    }

    [Fact]
    public void PassivePointRaisesTheStatIsSavedOnCloseAndIsRefusedInsideADungeon()
    {
        UI_PassivePanel panel = Element<UI_PassivePanel>();
        panel.Open();
        // One point in icon 1 adds 2 max HP (100 would become 102), and the panel's count of free
        // points drops by one.
        UI_PassiveElement vitality = panel.icons[1];
        float maxHp = avatar.MaxHp;
        vitality.GetComponentsInChildren<Button>().First(b => b.name == "Add1").onClick.Invoke();
        Assert.Equal(1, avatar.GetPassiveStat(1));
        Assert.Equal(maxHp + 2, avatar.MaxHp);
        Assert.Equal(("1", "Max HP +2"), (vitality.pointText.text, vitality.statText.text));
        Assert.Equal((avatar.maxPassivePoint - 1).ToString(), panel.pointText.text);
        panel.Close();
        // Closing the panel stores the point in the save under PassivePoint_ followed by the icon
        // index.
        Assert.Equal(1, SaveManager.Current.GetInt("PassivePoint_1"));

        // With IsInDungeon set to 1 in the dungeon environment, AddPoint leaves both the stat and
        // max HP unchanged.
        DungeonManager.Instance.dungeonEnvironment["IsInDungeon"] = 1;
        panel.Open();
        panel.icons[1].AddPoint(1);
        Assert.Equal(1, avatar.GetPassiveStat(1));
        Assert.Equal(maxHp + 2, avatar.MaxHp);
    }

    [Fact]
    public void ANewChapterShowsItsNoticeWhichFadesAwayByItself()
    {
        UI_NewChapterNoti notice = Element<UI_NewChapterNoti>();
        // After 120 frames every page of the multi-image box is confirmed until it closes, and
        // only then is the chapter changed.
        EngineLoop.RunFrames(120, Frame);
        UI_MessageBox_MultiImageYes tutorial = Element<UI_MessageBox_MultiImageYes>();
        while (tutorial.IsOpened) tutorial.Yes();
        // Setting the synced chapter value opens the notice at once, without a frame being run.
        avatar.localDataStorage.Networkchapter = 2;
        Assert.True(notice.IsOpened);
        Assert.Equal("Chapter 2: Beyond the Tower", notice.chapterNameText.text);
        EngineLoop.RunFrames(60, Frame);
        Assert.True(notice.canvasGroup.alpha > 0.9f);
        // One second in, the notice is nearly opaque. Within ten more seconds at 60 frames each,
        // it closes and deactivates by itself.
        EngineLoop.RunFrames(60 * 10, Frame);
        Assert.False(notice.IsOpened);
        Assert.False(notice.gameObject.activeSelf);
    }

    [Fact]
    public void OptionWidgetsStoreTheirValuesAndTheOptionsAreSaved()
    {
        Element<UI_PausePanel>().Open();
        Toggle mute = Element<UI_MuteBackgroundAudioToggle>().toggle;
        // Clicking the mute toggle leaves it on, and Next on the screen-mode box moves it to mode
        // 1, shown as borderless.
        mute.OnPointerClick(new PointerEventData());
        Assert.True(OptionsBinding.Instance.Options.GetBool("Volume_MuteBackgroundAudio"));
        UI_ScreenModeBox screenMode = Element<UI_ScreenModeBox>();
        screenMode.box.Next();
        // Screen mode is kept in the device options, and the mute flag in the main options.
        Assert.Equal(1, OptionsBinding.Instance.DeviceOptions.GetInt("ScreenMode"));
        Assert.Equal(("Screen: borderless", "Class: melee"), (screenMode.valueText.text.text, Element<UI_SelectCharacterClassBox>().valueText.text.text));
        OptionsBinding.Instance.Save();

        // A new SaveData reads the Options file back from storage, which shows that the Save call
        // above wrote the flag there.
        SaveData saved = new SaveData(false, ".cfg", 0);
        saved.Load("Options");
        Assert.True(saved.GetBool("Volume_MuteBackgroundAudio"));
    }
}

/// <summary>The inventory screen moves and drops items; the merchant stall's safe is viewed and taken from.</summary>
public class InventoryScreenTests : EngineTest
{
    PlayerAvatar avatar;

    public InventoryScreenTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(10, Frame);
    }

    /// <summary>
    /// This Click targets inventory icons rather than buttons, and cells are named Cell_x_y.
    /// </summary>
    static void Click(string name) => GameObject.Find(name).GetComponent<UI_NewInventoryIcon>().OnPointerClick(new PointerEventData());

    [Fact]
    public void AnItemIsMovedBetweenCellsSwappedAndDroppedOnTheGround()
    {
        avatar.Inventory.AddItem(new ItemMetadata(501, 1001));
        avatar.Inventory.AddItem(new ItemMetadata(502, 1002));
        // The inventory action opens the character status panel, which holds the grid.
        PlayerInputController.Instance.inventoryAction.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        PlayerInputController.Instance.inventoryAction.Set(0f);
        UI_CharacterStatusPanel panel = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        Assert.True(panel.IsOpened);

        // A click on a filled cell picks up its item, and a click on another cell places it there.
        // The item it displaces goes back to the first cell: 502 is picked from (1,0) and put on
        // (4,2), and 501 ends at (1,0).
        Click("Cell_0_0");
        Assert.Equal(501, UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp.Item.InstanceID);
        Click("Cell_4_2");
        Assert.Null(avatar.Inventory.FindItem(0, 0));
        Assert.Equal(501, avatar.Inventory.FindItem(4, 2).InstanceID);
        Click("Cell_1_0");
        Click("Cell_4_2");
        Assert.Equal(502, avatar.Inventory.FindItem(4, 2).InstanceID);
        Assert.Equal(501, avatar.Inventory.FindItem(1, 0).InstanceID);

        Click("Cell_1_0");
        UI_ItemDropZone dropZone = GameObject.Find("DropZone").GetComponent<UI_ItemDropZone>();
        // Pressing the drop zone while holding an item takes it out of the grid into the temporary
        // inventory, not onto the ground.
        dropZone.OnPointerDown(new PointerEventData());
        Assert.Null(avatar.Inventory.FindItem(1, 0));
        Assert.Single(avatar.Inventory.temporaryInventory);

        // Taken back from the temporary storage: refused where the cell is taken, put into a free one.
        GameObject.Find("Dropped0").GetComponent<UI_DraggableTempItemIcon>().OnPointerClick(new PointerEventData());
        // (4,2) still holds 502, so this placement is refused and the item stays in temporary
        // storage. A frame runs before its icon is clicked again.
        Click("Cell_4_2");
        Assert.Equal(502, avatar.Inventory.FindItem(4, 2).InstanceID);
        Assert.Single(avatar.Inventory.temporaryInventory);
        EngineLoop.RunFrame(Frame);
        GameObject.Find("Dropped0").GetComponent<UI_DraggableTempItemIcon>().OnPointerClick(new PointerEventData());
        Click("Cell_3_3");
        Assert.Equal(501, avatar.Inventory.FindItem(3, 3).InstanceID);
        Assert.Empty(avatar.Inventory.temporaryInventory);

        Click("Cell_3_3");
        dropZone.OnPointerDown(new PointerEventData());
        Assert.Single(avatar.Inventory.temporaryInventory);
        // Closing the panel empties the temporary inventory onto the ground within one unit of the
        // player. 1001 is the entity the item 501 was made with.
        panel.Close();
        Assert.Empty(avatar.Inventory.temporaryInventory);
        Item dropped = GameObject.Find("LootableItem(Clone)").GetComponent<Item>();
        Assert.Equal(1001, dropped.entityID);
        Assert.True(Vector2.Distance(dropped.transform.position, avatar.transform.position) <= 1f);
    }

    [Fact]
    public void AThrownItemIsPickedUpIntoAFreeCellAndLeftLyingWhileNoCellIsFree()
    {
        avatar.Inventory.AddItem(new ItemMetadata(501, 1001));
        Vector3 spot = avatar.transform.position + Vector3.right;
        avatar.Inventory.ThrowItem(0, 0, spot);
        Item thrown = GameObject.Find("LootableItem(Clone)").GetComponent<Item>();
        // Adding 1 minus the current count sets storage to 1, and with 502 added the test expects
        // no cell to be free.
        avatar.Inventory.AddStorage((short)(1 - avatar.Inventory.CurrentInventoryStorage));
        avatar.Inventory.AddItem(new ItemMetadata(502, 1002));

        // With no room, the pickup fails: the thrown object still exists and 501 is not in the
        // inventory.
        InteractAt(avatar, spot);
        Assert.True(thrown);
        Assert.Null(avatar.Inventory.FindItemByInstanceID(501));

        // Inside a Permission scope the item at (0,0) is forced out to free a cell. The next
        // interact picks up the thrown item, and Unity's destroyed-object check turns thrown
        // false.
        using (new GridInventory.Permission(avatar.Inventory)) avatar.Inventory.ForceRemoveItem(0, 0);
        PressInteract();
        Assert.False(thrown);
        Assert.Equal(1001, avatar.Inventory.FindItemByInstanceID(501).EntityID);
    }

    [Fact]
    public void DroppingAStackAsksHowManyAndTakesOnlyThat()
    {
        avatar.Inventory.AddItem(new ItemMetadata(701, 3001, 3));
        // The third argument of ItemMetadata is the quantity, so one cell holds a stack of 3.
        NewItemOwnInstance potions = Assert.Single(avatar.Inventory.inventoryMatrix.Values);
        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().Open();
        Click($"Cell_{potions.XIdx}_{potions.YIdx}");
        GameObject.Find("DropZone").GetComponent<UI_ItemDropZone>().OnPointerDown(new PointerEventData());
        UI_MessageBox_Number box = UIManager.Instance.GetElement<UI_MessageBox_Number>();
        Assert.True(box.IsOpened);
        Assert.Equal(3, box.Value);
        // Down lowers the count from 3 to 2, and confirming drops 2 and leaves 1 in the cell.
        box.Down();
        box.Yes();
        Assert.Equal(1, avatar.Inventory.FindItem(potions.XIdx, potions.YIdx).Quantity);
        Assert.Equal(2, Assert.Single(avatar.Inventory.temporaryInventory).quantity);

        // Put back while the held stack has filled up again, they don't fit: they stay dropped.
        avatar.Inventory.AddItem(new ItemMetadata(702, 3001, 2));
        EngineLoop.RunFrame(Frame);
        // The second add refills the cell's stack to 3, so the 2 dropped items cannot be put back
        // and stay in temporary storage.
        GameObject.Find("Dropped0").GetComponent<UI_DraggableTempItemIcon>().OnPointerClick(new PointerEventData());
        Click("Cell_3_3");
        Assert.Equal(3, avatar.Inventory.FindItem(potions.XIdx, potions.YIdx).Quantity);
        Assert.Equal(2, Assert.Single(avatar.Inventory.temporaryInventory).quantity);
    }

    [Fact]
    public void ShrinkingTheBagThrowsACutItemThatNoKeptCellHolds()
    {
        GridInventory inventory = avatar.Inventory;
        // Storage goes up to 4, items fill positions 0, 1 and 3, and then storage shrinks by 2.
        // The item at position 3, 503, is cut and thrown as entity 1004, while 501 at position 1
        // stays.
        inventory.AddStorage((short)(4 - inventory.CurrentInventoryStorage));
        foreach (int idx in new[] { 0, 1, 3 })
        {
            // Instance ids are 500 + idx and entity ids 1001 + idx, so idx 3 gives 503 and 1004.
            inventory.AddItemAtPosition(new ItemMetadata(500 + idx, 1001 + idx, 1), inventory.IdxToPos(idx), 0, false);
        }

        inventory.AddStorage(-2);
        Assert.Null(inventory.FindItemByInstanceID(503));
        Assert.Equal(1004, GameObject.Find("LootableItem(Clone)").GetComponent<Item>().entityID);
        Assert.Equal(501, inventory.FindItem(inventory.IdxToPos(1)).InstanceID);
    }

    [Fact]
    public void ASephiriteOnTheGroundOffersItsRewardsAndAClickedCardGoesIntoTheInventory()
    {
        GameObject crystal = Object.Instantiate(Resources.Load<GameObject>("Sephirite/Sephirite"), avatar.transform.position + Vector3.right, Quaternion.identity);
        crystal.GetComponent<Sephirite>().Initialize(77);
        Mirror.NetworkServer.Spawn(crystal);
        // Using the crystal opens three cards. After the second card is clicked and a frame runs,
        // its entity is the only item in the inventory and the crystal is destroyed.
        crystal.GetComponent<Interactable>().Interactive(avatar.gameObject);

        UI_SephiriteRewardPanel panel = UIManager.Instance.GetElement<UI_SephiriteRewardPanel>();
        Assert.True(panel.IsOpened);
        UI_SephiriteRewardElement[] cards = panel.content.GetComponentsInChildren<UI_SephiriteRewardElement>();
        Assert.Equal(3, cards.Length);
        int chosen = cards[1].reward.entityID;
        cards[1].GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame(Frame);
        Assert.Equal(chosen, Assert.Single(avatar.Inventory.inventoryMatrix.Values).EntityID);
        Assert.False(crystal);
    }

    [Fact]
    public void ASephiriteOffersNoItemThatCannotBeAReward()
    {
        Sephirite crystal = Object.Instantiate(Resources.Load<GameObject>("Sephirite/Sephirite")).GetComponent<Sephirite>();
        // Two hundred seeds are tried, each generating rewards for the player, and no reward may
        // be an item flagged cannotBeReward.
        for (int seed = 0; seed < 200; seed++)
        {
            crystal.Initialize(seed);
            crystal.GenerateItems(avatar.gameObject);
            Assert.DoesNotContain(crystal.Rewards, reward => ItemDatabase.FindItemById(reward.entityID).cannotBeReward);
        }
    }

    /// <summary>A Sephirite on the ground holding one reward is used: its card shows.</summary>
    UI_SephiriteRewardElement ShowCard(int entityID, int instanceID)
    {
        GameObject crystal = Object.Instantiate(Resources.Load<GameObject>("Sephirite/Sephirite"), avatar.transform.position + Vector3.right, Quaternion.identity);
        // The reward is added directly without Initialize, so the single card shows exactly this
        // entity.
        crystal.GetComponent<Sephirite>().Rewards.Add(new SephiriteRewardMetadata(entityID, instanceID));
        Mirror.NetworkServer.Spawn(crystal);
        crystal.GetComponent<Interactable>().Interactive(avatar.gameObject);
        return UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().content.GetComponentInChildren<UI_SephiriteRewardElement>();
    }

    [Fact]
    public void ALegendCardSparklesWhileItIsShown()
    {
        UI_SephiriteRewardElement card = ShowCard(1003, 901);
        Run(0.5f);
        // Half a second after the card is shown, exactly two pooled effects on it are active.
        Assert.Equal(2, card.pooled.Count(fx => fx.gameObject.activeSelf));
    }

    [Fact]
    public void AWeaponSkillCardShowsItsSkillsIconBesideTheCharm()
    {
        UI_SephiriteRewardElement card = ShowCard(1234, 902);
        // The first sub icon of entity 1234's card is the skill icon.
        Assert.Equal("SwordDashIcon", card.subIconImages[0].sprite.name);
    }

    [Fact]
    public void TheItemBoxOpensOnlyInTestModeSearchesAndGivesTheClickedItem()
    {
        UI_ItemBoxPanel box = UIManager.Instance.GetElement<UI_ItemBoxPanel>();
        PlayerInputController input = PlayerInputController.Instance;
        input.itemBoxAction.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        input.itemBoxAction.Set(0f);
        // Without test mode the item-box action opens nothing.
        Assert.False(box.IsOpened);

        input.isTestMode = true;
        input.itemBoxAction.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        input.itemBoxAction.Set(0f);
        Assert.True(box.IsOpened);
        // One frame after the search text is set, every icon shown must contain it, lower-cased,
        // in its item name.
        box.searchInput.text = "Ice Sword";
        EngineLoop.RunFrames(1, Frame);
        UI_ItemIcon[] icons = box.contents.GetComponentsInChildren<UI_ItemIcon>();
        Assert.All(icons, shown => Assert.Contains("ice sword", ItemDatabase.FindItemById(shown.Item.entityID).Name.ToLower()));
        UI_ItemIcon icon = icons.Single(shown => shown.Item.entityID == 1002);
        // Clicking the icon of entity 1002 places exactly that one item in the empty inventory.
        icon.button.onClick.Invoke();
        Assert.Equal(1002, Assert.Single(avatar.Inventory.inventoryMatrix.Values).EntityID);
    }

    [Fact]
    public void TradingOpensTheSafesStockAndTakesAnItemOnlyWhileThereIsRoom()
    {
        GameObject floor = Object.Instantiate(Resources.Load<GameObject>("Floors/Tower1_Shop"), new Vector3(0, 2000), Quaternion.identity);
        // The floor is built like TravelTests' Floor helper, and one frame lets generation stock
        // the safe.
        floor.GetComponent<FloorGenerator>().Connect(new FloorData { guid = "Tower1_Shop", name = "Tower1_Shop" }, 7, 0, 0);
        Mirror.NetworkServer.Spawn(floor);
        floor.GetComponent<FloorGenerator>().NetworkrequestGeneration = true;
        EngineLoop.RunFrame(Frame);
        Safe safe = floor.GetComponentInChildren<Safe>();
        // The instance at (0,0) of the safe is noted so it can be found again in the player's
        // inventory.
        int flameSword = safe.Inventory.FindItem(0, 0).InstanceID;

        safe.Trade(avatar.gameObject);
        UI_InventoryViewer viewer = UIManager.Instance.GetElement<UI_InventoryViewer>();
        Assert.True(viewer.IsOpened);
        // Twelve icons are shown, and three of them hold items.
        Assert.Equal(12, viewer.icons.Count(icon => icon.gameObject.activeSelf));
        Assert.Equal(3, viewer.icons.Count(icon => icon.Item != null));
        viewer.icons[0].OnSelect(null);
        UI_CharmTooltip tooltip = UIManager.Instance.GetElement<UI_CharmTooltip>();
        Assert.True(tooltip.IsOpened);
        Assert.Equal("Flame Sword", tooltip.nameText.text);
        UI_ItemCategoryElement fire = tooltip.categorySet.pool[0];
        Assert.True(fire.gameObject.activeSelf);
        // The first pooled category entry of the tooltip is active and starts with Fire at a count
        // of 0.
        Assert.StartsWith("Fire (0 / ", fire.nameText.text);
        viewer.icons[0].OnPointerClick(new PointerEventData());
        Assert.Null(safe.Inventory.FindItem(0, 0));
        Assert.Equal(1001, avatar.Inventory.FindItemByInstanceID(flameSword).EntityID);

        // Cutting the player back to one storage leaves no room, so clicking the second icon
        // leaves the safe's item at (1,0) in place.
        avatar.Inventory.AddStorage((short)(1 - avatar.Inventory.CurrentInventoryStorage));
        viewer.icons[1].OnPointerClick(new PointerEventData());
        Assert.NotNull(safe.Inventory.FindItem(1, 0));
    }
}

/// <summary>The sample build's countdown shows only in a sample build.</summary>
public class SampleBuildTimerTests : EngineTest
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheCountdownRunsOnlyInASampleBuild(bool sampleBuild)
    {
        Program.Boot();
        // The flag is set after boot but before a profile is chosen and 120 frames run.
        ScreenFader.Instance.SampleBuild = sampleBuild;
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(120, Frame);
        UI_SampleDemoBuildTimer timer = UIManager.Instance.GetElement<UI_SampleDemoBuildTimer>();
        Assert.Equal(sampleBuild, timer.IsOpened);
        // The timer reads 29:58 in a sample build, and its text stays empty otherwise.
        Assert.Equal(sampleBuild ? "29:58" : "", timer.timerText.text);
    }
}

/// <summary>The host's Steam lobby, a second user joining it and the owner's leaving to the title.</summary>
public class SteamPartyTests : EngineTest
{
    [Fact]
    public void AFriendJoinsTheHostsLobbyIsListedAndIsKickedWhenTheHostGoesToTheTitle()
    {
        Program.Boot();
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(10, Frame);
        HeathenEngineering.SteamworksIntegration.LobbyManager lobbyManager = SingletonObject.Find("SteamManager").GetComponent<HeathenEngineering.SteamworksIntegration.LobbyManager>();
        Assert.True(lobbyManager.IsPlayerOwner);
        // The host owns a lobby from the start, and the dungeon manager records its id.
        Assert.Equal(lobbyManager.Lobby.id, DungeonManager.Instance.lobbyCreatedSteamId);

        HeathenEngineering.SteamworksIntegration.LobbyData lobby = lobbyManager.Lobby;
        // A second user with id 2 and nickname Friend joins. The lobby then has two members, the
        // list's first child shows that user, and a game log line names them.
        HeathenEngineering.SteamworksIntegration.UserData friend = new HeathenEngineering.SteamworksIntegration.UserData { id = 2, Nickname = "Friend" };
        Assert.True(lobby.Join(friend));
        Assert.Equal(2, lobby.Members.Length);
        SteamLobbyUserList list = UIManager.Instance.GetElement<SteamLobbyUserList>();
        Assert.Equal(friend, list.contentRoot.GetChild(0).GetComponent<HeathenEngineering.SteamworksIntegration.UI.FriendProfile>().UserData);
        Assert.Contains(GameLogWriter.Instance.lines, line => line.Key.Contains("Friend"));
        // the friend's card: its name, no host mark, and the owner's kick button
        UI_MultiplayerUserIcon card = list.contentRoot.GetChild(0).GetComponent<UI_MultiplayerUserIcon>();
        Assert.Equal(("Friend", false, true), (card.userNameText.text, card.hostImage.gameObject.activeSelf, card.kickButton.activeSelf));
        // The kick asks first. After Yes the friend leaves the lobby, and one frame later the list
        // is empty.
        card.kickButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().Yes();
        Assert.Single(lobby.Members);
        EngineLoop.RunFrames(1, Frame);
        Assert.Equal(0, list.contentRoot.childCount);

        // Going to the title and confirming leaves the lobby, and that lobby then refuses the
        // friend.
        UIManager.Instance.GetElement<UI_PausePanel>().GoToTitle();
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().Yes();
        Assert.False(lobbyManager.HasLobby);
        Assert.False(lobby.Join(friend));
    }
}
