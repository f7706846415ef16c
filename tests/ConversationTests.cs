/*
 * Tests the lobby NPCs' conversations end to end: each test walks up to an NPC, clicks a choice
 * button, then checks inventory, dropped loot, weapons, switches, save data, UI panels, the camera
 * and the NPCs themselves. Click finds a button by its object name, invokes it, and steps one
 * frame so the next node runs; Loot gathers the network-spawned items.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The lobby's NPCs run their conversations, the graphs of the asset table, when the
/// player walks up to one and presses interact; each conversation node type runs in one of them.
/// </summary>
public class ConversationTests : SquareTest
{
    static void Click(string button)
    {
        // GameObject.Find returns null when no active object has that name, so a missing button
        // fails with a null reference.
        GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrame(Frame);
    }

    /// <summary>
    /// Where(i =&gt; i) uses Unity's object truth test, dropping spawned objects that have no Item
    /// component or have been destroyed.
    /// </summary>
    static Item[] Loot() => NetworkServer.spawned.Values.Select(i => i.GetComponent<Item>()).Where(i => i).ToArray();

    [Fact]
    public void TheVillagersCharmAndThePortersBoxEndOnTheGround()
    {
        TalkTo("Villager");
        Click("Yes");
        // The villager's charm is item 1001, and it is the only item in the inventory.
        Assert.Equal(1001, avatar.Inventory.inventoryMatrix.Values.Single().EntityID);
        Assert.Equal("You received a charm.", UIManager.Instance.GetElement<UI_SystemMessage>().Message);

        Transform porter = TalkTo("Porter");
        Click("Yes");
        Assert.Empty(avatar.Inventory.inventoryMatrix);
        // The porter takes the charm, which lands one unit below the avatar, and drops box 4001
        // one unit left of itself.
        Assert.Contains(Loot(), i => i.entityID == 1001 && i.transform.position == avatar.transform.position + Vector3.down);
        Assert.Contains(Loot(), i => i.entityID == 4001 && i.transform.position == porter.position + Vector3.left);
    }

    [Fact]
    public void TheQuartermasterKeepsTheWeaponAndGivesItBack()
    {
        TalkTo("Blacksmith");
        // The blacksmith offers no No button, only Yes.
        Assert.Null(GameObject.Find("No"));
        Click("Yes");
        WeaponControllerSimple weapons = avatar.GetComponent<WeaponControllerSimple>();
        Assert.Equal(1, weapons.currentWeapon.entityId);
        Assert.Equal("The blacksmith hands you a flame sword.", GameLogWriter.Instance.lines[^1].Key);

        TalkTo("Quartermaster");
        Click("Yes");
        // The choice is stored both in the player's local data and under StartingWeaponID in the
        // save.
        Assert.Equal(1, avatar.GetComponent<PlayerLocalDataStorage>().defaultWeapon);
        Assert.Equal(1, SaveManager.Current.GetInt("StartingWeaponID", 0));

        weapons.UnequipWeapon();
        EngineLoop.RunFrame(Frame);
        // Unity's object truth test shows that no weapon is equipped.
        Assert.False(weapons.currentWeapon);
        TalkTo("Quartermaster");
        // With the weapon unequipped, choosing No gives weapon 1 back.
        Click("No");
        Assert.Equal(1, weapons.currentWeapon.entityId);
    }

    [Fact]
    public void TheCrierAndTheScholarSetSwitchesTheSaveFlagAndTheDungeonVariable()
    {
        TalkTo("Crier");
        Click("Yes");
        Assert.True(SwitchManager.GetSwitch("FestivalBell"));
        Assert.Equal(1, DungeonManager.Instance.dungeonEnvironment["Festival"]);

        TalkTo("Scholar");
        // The 40 frames let the scholar's talk finish before its switch and save flag are checked.
        EngineLoop.RunFrames(40, Frame);
        Assert.True(SwitchManager.GetDestinySwitch("HeardTownHistory"));
        Assert.True(SaveManager.Current.GetBool("ScholarMet"));
        // the talk saved the profile: the slot's file holds the flag
        Assert.True(SaveManager.Load("SLOT1") && SaveManager.Current.GetBool("ScholarMet"));
    }

    [Fact]
    public void TheCollectorAsksThenTakesTheCharmAndPaysSapphires()
    {
        TalkTo("Villager");
        Click("Yes");
        TalkTo("Collector");
        Assert.True(UIManager.Instance.GetElement<UI_TalkingPanel>().IsOpened);
        // While the talk is open the avatar's input is blocked; No closes it, keeps the charm and
        // releases the input.
        Assert.True(input.BlockAvatarInput);
        Click("No");
        Assert.Single(avatar.Inventory.inventoryMatrix);
        Assert.False(UIManager.Instance.GetElement<UI_TalkingPanel>().IsOpened);
        Assert.False(input.BlockAvatarInput);

        CanvasGroup purse = UIManager.Instance.GetElement<UI_SapphireIndicator>().GetComponent<CanvasGroup>();
        Assert.Equal(0f, purse.alpha);
        TalkTo("Collector");
        Click("Yes");
        // The extra frame lets the purse indicator show before its alpha and text are read.
        EngineLoop.RunFrame(Frame);
        Assert.Empty(avatar.Inventory.inventoryMatrix);
        Assert.Equal(3, avatar.GetComponent<PlayerLocalDataStorage>().sapphire);
        Assert.Equal(3, SaveManager.Current.GetInt("Sapphire", 0));
        // Paying shows the purse, with alpha going from 0 to 1, and its text shows the new total
        // of 3.
        Assert.Equal(1f, purse.alpha);
        Assert.Equal("3", UIManager.Instance.GetElement<UI_SapphireIndicator>().valueText.text);

        // Without the charm the talk ends unpaid.
        TalkTo("Collector");
        Click("Yes");
        EngineLoop.RunFrame(Frame);
        Assert.Equal(3, avatar.GetComponent<PlayerLocalDataStorage>().sapphire);
        Assert.False(UIManager.Instance.GetElement<UI_TalkingPanel>().IsOpened);
    }

    [Fact]
    public void TheScholarShowsTheSignAndTheGhostTakesItsCharmTellsItsLoreAndFades()
    {
        Transform scholar = TalkTo("Scholar");
        // The camera's target sits three units left of and two units above the scholar.
        Assert.Equal(scholar.position + new Vector3(-3, 2), GameCamera.Instance.targetTracker.Target.position);
        EngineLoop.RunFrames(40, Frame);
        TalkTo("Scholar");
        EngineLoop.RunFrames(40, Frame);
        Assert.True(LoreDatabase.FindById("RabbitTownHistory").CanBeViewed());
        // Exactly one log line names the town's history, so the lore is logged once.
        Assert.Single(GameLogWriter.Instance.lines, line => line.Key.Contains("History of Rabbit Town"));

        // the ghost takes back the villager's charm (GiveItem)
        TalkTo("Villager");
        Click("Yes");
        GridInventory ghostBag = square.Find("Ghost").GetComponent<GridInventory>();
        Transform ghost = TalkTo("Ghost");
        Click("Yes");
        EngineLoop.RunFrames(2, Frame);
        Assert.Empty(avatar.Inventory.inventoryMatrix);
        Assert.Equal(1001, ghostBag.inventoryMatrix.Values.Single().EntityID);
        Assert.True(LoreDatabase.FindById("SephiriteOrigin").CanBeViewed());
        Assert.True(ScreenFader.Instance.IsFading);
        // The ghost's transform is destroyed, which Unity's truth test shows as false.
        Assert.False(ghost);
    }

    [Fact]
    public void TheMotherSendsForHerBoyWhoFollowsAndTheWoundedKnightDies()
    {
        UnitAI_NewBasic boy = square.Find("LostBoy").GetComponent<UnitAI_NewBasic>();
        TalkTo("Mother");
        Click("Yes");
        EngineLoop.RunFrames(15, Frame);
        Assert.Same(avatar, boy.Avatar.Leader);
        // The boy now follows the avatar and shares its faction.
        Assert.Equal(avatar.faction, boy.Avatar.faction);
        float from = boy.transform.position.x;
        input.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(60, Frame);
        input.moveAction.Set(Vector2.zero);
        // After the avatar walks right for 60 frames, the boy must be more than 2 units further
        // right.
        Assert.True(boy.transform.position.x > from + 2f, "the boy walks after the player");

        Transform knight = TalkTo("WoundedKnight");
        Click("Yes");
        // Choosing Yes destroys the knight's object.
        Assert.False(knight);
    }

    [Fact]
    public void InnRestHealsTheListenerAndPassesTime()
    {
        avatar.hp = 10;
        float time = GameCamera.Instance.sunAndMoon.dayCycle.currentTime;
        TalkTo("Innkeeper");
        EngineLoop.RunFrames(70, Frame);

        Assert.True(avatar.hp >= 60, "half the HP healed besides the lobby's regeneration");
        // The day cycle must advance by between 0.1 and 0.11.
        Assert.InRange(GameCamera.Instance.sunAndMoon.dayCycle.currentTime - time, 0.1f, 0.11f);
    }
}
