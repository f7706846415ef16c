/*
 * Boots, chooses profile 1 and runs 150 frames before each test, then uses props on lobby floors
 * by placing the avatar at an offset from a floor's position and pressing interact. The facts
 * cover a lore sign and mural, an NPC's greeting and its conversation with input locked, a shop
 * merchant's trade and negotiation tooltip, the fountain tutorial and dimension pocket, the town
 * service panels with a costume tutorial shown after two deaths, and a quest chest that goes away
 * once emptied.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>Talk props, the merchant's stall, the town services and the quest chest.</summary>
public class TalkAndServicePropTests : EngineTest
{
    readonly PlayerAvatar avatar;
    readonly PlayerInputController input;

    public TalkAndServicePropTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        input = PlayerInputController.Instance;
        // The 150 frames let the lobby floors and the first tutorial box appear before any fact
        // runs.
        EngineLoop.RunFrames(150, Frame);
    }

    /// <summary>
    /// Looks up the UI element of type T on the UI manager.
    /// </summary>
    static T UI<T>() where T : Component => UIManager.Instance.GetElement<T>();

    /// <summary>
    /// Takes the first floor whose name starts with the given text; Interact's offsets are relative
    /// to its position.
    /// </summary>
    static Vector3 FloorPosition(string name) => FloorGenerator.FloorGenerators.Find(f => f.name.StartsWith(name)).transform.position;

    /// <summary>
    /// A property rather than a field, so each read finds the speech bubbles shown at that moment.
    /// </summary>
    static UI_SpeechBubble[] Bubbles => UIManager.Instance.GetComponentsInChildren<UI_SpeechBubble>();

    /// <summary>Stands at the floor's point and presses interact, then runs frames.</summary>
    void Interact(string floor, float x, float y, int frames = 2)
    {
        // The avatar is moved with ReqSetPosition, and one frame passes before the press so it
        // stands at the point when interact is read.
        avatar.ReqSetPosition(FloorPosition(floor) + new Vector3(x, y), true);
        EngineLoop.RunFrame(Frame);
        PressInteract(frames);
    }

    void PressInteract(int frames)
    {
        PressInteract();
        EngineLoop.RunFrames(frames, Frame);
    }

    [Fact]
    public void SignTellsItsLoreInABubbleUnlessInBattleAndTheMuralOpensThePanel()
    {
        // While isInBattle is 1 the sign refuses with a system message and shows no bubble.
        avatar.isInBattle = 1;
        Interact("RabbitTown_Square", 6, 2);
        Assert.Equal("You cannot read this during a battle.", UI<UI_SystemMessage>().Message);
        Assert.Empty(Bubbles);

        avatar.isInBattle = 0;
        // The avatar still stands at the sign, so a press alone reads it now that the battle flag
        // is cleared; the 120 frames show the bubble and mark the lore as viewable.
        PressInteract(120);
        Assert.True(LoreDatabase.FindById("RabbitTownHistory").CanBeViewed());
        Assert.Equal("Rabbit Town was built around the old fountain.", Bubbles.Single().contextText.text);
        // Another press, with 40 frames after it, clears the bubble.
        PressInteract(40);
        Assert.Empty(Bubbles);

        // The point at (-1, 4) opens a box; Yes and 200 frames take the avatar to the memory
        // floor.
        Interact("RabbitTown_Square", -1, 4);
        UI<UI_MessageBoxHolder>().Yes();
        EngineLoop.RunFrames(200, Frame);
        Interact("RabbitTown_Memory", 1, 4);
        Assert.True(UI<UI_LorePanel>().IsOpened);
        // The mural opens the lore panel, which lists one entry.
        Assert.Equal(1, UI<UI_LorePanel>().content.childCount);
    }

    [Fact]
    public void OldRabbitGreetsThenTalksLineByLineWithTheInputLocked()
    {
        // Standing at (6, 5.5) for 90 frames brings the greeting bubble without any press.
        avatar.ReqSetPosition(new Vector3(6, 5.5f), true);
        EngineLoop.RunFrames(90, Frame);
        Assert.Equal("Hello there, young one!", Bubbles.Single().contextText.text);

        // A press starts the talk: avatar input is blocked, the UI is hidden and the letterbox
        // opens.
        PressInteract(60);
        Assert.True(input.BlockAvatarInput);
        Assert.True(UIManager.Instance.IsHidden);
        Assert.True(UI<UI_EventLetterBox>().IsOpened);
        Assert.Equal("The tower swallowed my son.", Bubbles.Single().contextText.text);

        // Two presses, the second with no frames after it, reach the third line.
        PressInteract(30);
        PressInteract(0);
        Assert.Equal("Bring back a sapphire and I will tell you more.", Bubbles.Single().contextText.text);
        PressInteract(30);
        // The last press ends the talk, restores input and UI, closes the letterbox and clears the
        // current conversation prop.
        Assert.False(input.BlockAvatarInput);
        Assert.False(UIManager.Instance.IsHidden);
        Assert.False(UI<UI_EventLetterBox>().IsOpened);
        Assert.Null(SImpleConversationProp.CurrentConversationProp);
    }

    [Fact]
    public void StallTradesWithItsMerchantOutsideBattleAndShowsTheNegotiation()
    {
        // The shop floor is spawned at (2000, 0) so FloorPosition can find it by name.
        GameObject shop = Object.Instantiate(Resources.Load<GameObject>("Floors/Tower1_Shop"), new Vector3(2000, 0), Quaternion.identity);
        NetworkServer.Spawn(shop);
        UnitAvatar merchant = shop.transform.Find("Merchant").GetComponent<UnitAvatar>();
        string tradedWith = null;
        // The handler records the id of the merchant the trade began with.
        avatar.OnTradeBeginServerside += id => tradedWith = id;

        Interact("Tower1_Shop", 5, 4);
        Assert.Equal("Merchant_Duck", tradedWith);
        tradedWith = null;
        // Once the merchant is in battle, a press starts no trade and shows a refusal message.
        merchant.isInBattle = 1;
        PressInteract(1);
        Assert.Null(tradedWith);
        Assert.Equal("You cannot use this now.", UI<UI_SystemMessage>().Message);

        // The merchant's Negotiation is 4 and the avatar's is 7; selecting the opener shows a
        // tooltip with both 85% and 45%.
        merchant.AddCustomStat(ECustomStat.Negotiation, 4);
        avatar.AddCustomStat(ECustomStat.Negotiation, 7);
        UI_NegotiationTooltipOpener opener = UI<UI_NegotiationTooltipOpener>();
        opener.Initialize(merchant, avatar);
        opener.OnSelect(null);
        Assert.Contains("85%", UI<UI_CommonTooltip>().descriptionText.text);
        Assert.Contains("45%", UI<UI_CommonTooltip>().descriptionText.text);
        // Deselecting and one frame close the tooltip.
        opener.OnDeselect(null);
        EngineLoop.RunFrame(Frame);
        Assert.False(UI<UI_CommonTooltip>().IsOpened);
    }

    [Fact]
    public void FountainTutorialShowsOnceAndItsPocketKeepsWhatFits()
    {
        // The fountain tutorial is already open on the first start; the first Yes leaves it open
        // and the second closes it.
        UI_MessageBox_MultiImageYes box = UI<UI_MessageBox_MultiImageYes>();
        Assert.True(box.IsOpened);
        box.Yes();
        Assert.True(box.IsOpened);
        box.Yes();
        Assert.False(box.IsOpened);

        // The pocket holds 2 and four charms are unlocked; the pocket panel lists the two named
        // charm buttons.
        avatar.Inventory.dimensionPocket = 2;
        foreach (int charm in new[] { 1001, 1002, 1003, 1004 }) avatar.spawner.unlockedCharms.Add(charm);
        Interact("RabbitTown_Square", 1, 6);
        UI_DimensionPocketPanel pocket = UI<UI_DimensionPocketPanel>();
        Assert.Equal(new[] { "Charm_IceSword", "Charm_CarrotCharm" }, pocket.content.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.name));
        GameObject.Find("Charm_IceSword").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        GameObject.Find("Charm_CarrotCharm").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        pocket.Close();
        // Clicking both and closing leaves a saved DimensionPocketCount of 1 and one kept item,
        // entity 1002.
        Assert.Equal(1, SaveManager.Current.GetInt("DimensionPocketCount"));
        Assert.Equal(1002, avatar.localDataStorage.dimensionPocketItem.Single().entityID);

        // Stopping the host and choosing the profile again is a second start, and the tutorial
        // must not reopen.
        NetworkManager.singleton.StopHost();
        EngineLoop.RunFrame(Frame);
        Program.ChooseProfile(1);
        EngineLoop.RunFrames(150, Frame);
        Assert.False(box.IsOpened);
    }

    [Fact]
    public void TownServicesOpenTheirPanelsAndTheWardrobeTutorialComesAfterTwoDeaths()
    {
        // Two Yes clicks dismiss the fountain tutorial first.
        UI<UI_MessageBox_MultiImageYes>().Yes();
        UI<UI_MessageBox_MultiImageYes>().Yes();
        Interact("RabbitTown_Square", 8, 2);
        Assert.True(UI<UI_FruitSkewerPanel>().IsOpened);

        // The death count of 2 is set before the home floor is reached at (3, 7), with 200 frames
        // for the move.
        SaveManager.Current.SetInt("DeathCount", 2);
        Interact("RabbitTown_Square", 3, 7, 200);
        Interact("RabbitTown_Home", 1, 5);
        Assert.True(UI<UI_CostumePanel>().IsOpened);
        Interact("RabbitTown_Home", 6, 2);
        Assert.True(UI<UI_FarmPanel>().IsOpened);
        // After the costume and farm panels, 300 frames bring the wardrobe tutorial.
        EngineLoop.RunFrames(300, Frame);
        Assert.True(UI<UI_MessageBox_MultiImageYes>().IsOpened);
        UI<UI_MessageBox_MultiImageYes>().Yes();
        // The read defaults to true, so the check passes only if the tutorial wrote false to the
        // save.
        Assert.False(SaveManager.Current.GetBool("CostumeTutorial", true));
    }

    [Fact]
    public void QuestChestHoldsItsItemRewardsAndGoesOnceEmptied()
    {
        // The chest is spawned at (5, 2) and given a single item reward, 4001, with null as the
        // first argument to SetRewards.
        QuestChest chest = Object.Instantiate(Resources.Load<GameObject>("Prop/QuestChest"), new Vector3(5, 2), Quaternion.identity).GetComponent<QuestChest>();
        NetworkServer.Spawn(chest.gameObject);
        chest.SetRewards(null, new[] { new QuestReward { type = EQuestRewardType.Item, itemValue = ItemDatabase.FindItemById(4001) } });
        // The 120 frames let the reward reach the chest's inventory.
        EngineLoop.RunFrames(120, Frame);
        NewItemOwnInstance reward = chest.inventory.inventoryMatrix.Values.Single();
        Assert.Equal(4001, reward.EntityID);

        // ForceRemoveItem runs inside a Permission scope on the chest's inventory.
        using (new GridInventory.Permission(chest.inventory))
        {
            chest.inventory.ForceRemoveItem(reward.Position);
        }
        EngineLoop.RunFrames(70, Frame);
        // Seventy frames after the chest is emptied it is destroyed and compares equal to null.
        Assert.True(chest == null);
    }
}
