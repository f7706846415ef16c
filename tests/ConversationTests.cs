using System;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using XNode;
using Xunit;

/// <summary>
/// G10-G19: the lobby's blacksmith is given a conversation built as the editor saves one, and the
/// player walks up to it and presses interact, which runs the conversation step by step.
/// </summary>
public class ConversationTests : EngineTest
{
    readonly PlayerInputController input;
    readonly PlayerAvatar avatar;
    readonly UnitAI_NewBasic blacksmith, villager;
    RoleGraph graph;
    ConversationAvatarNode avatars;

    public ConversationTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        input = PlayerInputController.Instance;
        EngineLoop.RunFrames(90, Frame);
        Transform square = FloorGenerator.FloorGenerators.Find(f => f.name.StartsWith("RabbitTown_Square")).transform;
        blacksmith = square.Find("Blacksmith").GetComponent<UnitAI_NewBasic>();
        villager = square.Find("Villager").GetComponent<UnitAI_NewBasic>();
        NewGraph();
        Walk(1, 20);
    }

    /// <summary>A new conversation to build, with its avatar node.</summary>
    void NewGraph()
    {
        graph = ScriptableObject.CreateInstance<RoleGraph>();
        avatars = (ConversationAvatarNode)graph.AddNode(typeof(ConversationAvatarNode));
    }

    void Walk(float x, int frames)
    {
        input.moveAction.Set(new Vector2(x, 0));
        EngineLoop.RunFrames(frames, Frame);
        input.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrame(Frame);
    }

    T Step<T>(Action<T> set = null) where T : ConversationNode
    {
        T node = (T)graph.AddNode(typeof(T));
        set?.Invoke(node);
        return node;
    }

    /// <summary>Connects an output of the avatar node (self or listener) to an avatar input of a step.</summary>
    void Wire(string avatar, Node step, string input) => avatars.GetOutputPort(avatar).Connect(step.GetPort(input));

    /// <summary>Chains the steps, each one's flow output into the next one's "from", and ends the chain.</summary>
    void Chain(params ConversationNode[] steps)
    {
        ConversationNode[] all = steps.Append(Step<EndRoleNode>()).ToArray();
        for (int i = 0; i < steps.Length; i++) Link(all[i], all[i + 1]);
    }

    static void Link(ConversationNode step, ConversationNode next) => step.GetOutputPort(step is FunctionNode_MessageBox_JustYes ? "yesNode" : "to").Connect(next.GetPort("from"));

    void Talk()
    {
        blacksmith.role = graph;
        input.interactAction.Set(1f);
        EngineLoop.RunFrame(Frame);
        input.interactAction.Set(0f);
    }

    static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
    static ItemEntity Item(int id) => ItemDatabase.FindItemById(id);
    static Item[] Loot() => NetworkServer.spawned.Values.Select(i => i.GetComponent<Item>()).Where(i => i).ToArray();

    [Fact]
    public void G10_ItemsMoveBetweenInventoriesAndTheGround()
    {
        var create = Step<FunctionNode_GiveItem_Create>(n => n.item = Item(1001));
        var second = Step<FunctionNode_GiveItem_Create>(n => n.item = Item(1002));
        var give = Step<FunctionNode_GiveItem>(n => n.item = Item(1002));
        var drop = Step<FunctionNode_DropItem>();
        var ground = Step<FunctionNode_CreateItemOnGround>(n => n.itemEntity = Item(4001));
        var chest = Step<FunctionNode_CreateItemsInChest>();
        Wire("listener", create, "receive");
        Wire("listener", second, "receive");
        Wire("listener", give, "give");
        Wire("self", give, "receive");
        Wire("listener", drop, "inventory");
        Chain(create, second, give, drop, ground, chest);
        Talk();

        Assert.Empty(avatar.Inventory.inventoryMatrix);
        Assert.True(blacksmith.Avatar.Inventory.HasItem(Item(1002), out _, out _, out _));
        Assert.Contains(Loot(), i => i.entityID == 1001 && i.transform.position == avatar.transform.position + Vector3.down);
        Assert.Contains(Loot(), i => i.entityID == 4001 && i.transform.position == blacksmith.transform.position + Vector3.left);
    }

    [Fact]
    public void G11_WeaponIsEquippedSavedAndEquippedAgainFromTheSave()
    {
        var equip = Step<FunctionNode_EquipWeapon>(n => n.weapon = WeaponDatabase.FindWeaponById(1));
        var save = Step<FunctionNode_SaveCurrentWeapon>();
        Wire("listener", equip, "target");
        Chain(equip, save);
        Talk();
        WeaponSimple first = avatar.GetComponent<WeaponControllerSimple>().currentWeapon;
        Assert.Equal(1, first.entityId);
        Assert.Equal(1, avatar.GetComponent<PlayerLocalDataStorage>().defaultWeapon);
        Assert.Equal(1, SaveManager.Current.GetInt("StartingWeaponID", 0));

        NewGraph();
        var saved = Step<FunctionNode_EquipSavedWeapon>();
        Wire("listener", saved, "target");
        Chain(saved);
        Talk();
        EngineLoop.RunFrame(Frame);
        Assert.False(first);
        Assert.Equal(1, avatar.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
    }

    [Fact]
    public void G12_SwitchesSaveFlagAndDungeonVariableAreSet()
    {
        var sw = Step<FunctionNode_SetSwitch>(n => n.switchName = "Bell");
        var destiny = Step<FunctionNode_DestinyChange>(n => n.destinySwitchName = "BellRung");
        var flag = Step<FunctionNode_SaveSetBool>(n => n.saveKey = "BellHeard");
        var env = Step<FunctionNode_SetDungeonEnvironment>(n => { n.id = "Bells"; n.value = 3; });
        Wire("listener", env, "actor");
        Chain(sw, destiny, flag, env);
        Talk();

        Assert.True(SwitchManager.GetSwitch("Bell"));
        Assert.True(SwitchManager.GetDestinySwitch("BellRung"));
        Assert.True(SaveManager.Current.GetBool("BellHeard"));
        Assert.Equal(3, DungeonManager.Instance.dungeonEnvironment["Bells"]);
    }

    [Fact]
    public void G13_TextCommandsRunAndAFailingOneDoesNotStopTheTalk()
    {
        var broken = Step<FunctionNode_CustomScript>(n => n.function = "ChangeChapter");
        var ea = Step<FunctionNode_CustomScript>(n => n.function = "EarlyAccessEnd 4");
        var chapter = Step<FunctionNode_CustomScript>(n => n.function = "ChangeChapter 2");
        Chain(broken, ea, chapter);
        Talk();

        Assert.True(SaveManager.Current.GetBool("EarlyAccessPhase4"));
        Assert.True(UIManager.Instance.GetElement<UI_MessageBoxHolder>().IsOpened);
        Assert.Equal(2, avatar.GetComponent<PlayerLocalDataStorage>().chapter);
    }

    [Fact]
    public void G14_MessageBoxesHoldTheTalkAndBranchOnTheAnswer()
    {
        var notice = Step<FunctionNode_MessageBox_JustYes>(n => n.message = new LocalizedString("Blacksmith_Greeting"));
        var toast = Step<FunctionNode_SystemMessage>(n => n.message = new LocalizedString("Villager_Thanks"));
        var log = Step<FunctionNode_SystemLog>(n => n.logMessage = new LocalizedString("Blacksmith_Gave"));
        var ask = Step<FunctionNode_MessageBox>(n => n.message = new LocalizedString("Villager_Offer"));
        var yes = Step<FunctionNode_SaveSetBool>(n => n.saveKey = "Accepted");
        var no = Step<FunctionNode_SaveSetBool>(n => n.saveKey = "Refused");
        Link(notice, toast);
        Link(toast, log);
        Link(log, ask);
        ask.GetOutputPort("yesNode").Connect(yes.GetPort("from"));
        ask.GetOutputPort("noNode").Connect(no.GetPort("from"));
        Chain(yes);
        Chain(no);
        Talk();
        Assert.True(UIManager.Instance.GetElement<UI_TalkingPanel>().IsOpened);
        Assert.True(input.BlockAvatarInput);
        Assert.Null(GameObject.Find("No"));

        Click("Yes");
        EngineLoop.RunFrame(Frame);
        Assert.Equal("You received a charm.", UIManager.Instance.GetElement<UI_SystemMessage>().Message);
        Assert.Equal("The blacksmith hands you a flame sword.", GameLogWriter.Instance.lines[^1].Key);
        Click("No");
        EngineLoop.RunFrame(Frame);
        Assert.True(SaveManager.Current.GetBool("Refused"));
        Assert.False(SaveManager.Current.GetBool("Accepted"));
        Assert.False(UIManager.Instance.GetElement<UI_TalkingPanel>().IsOpened);
        Assert.False(input.BlockAvatarInput);
    }

    [Fact]
    public void G15_CameraLooksAtTheSpeakerThenTheScreenFades()
    {
        var look = Step<FunctionNode_MoveCamera>(n => { n.waitTime = 0.5f; n.cameraMovePos = new Vector2(0, 2); });
        var sound = Step<FunctionNode_PlaySoundFx>();
        var fade = Step<FunctionNode_ScreenFade>(n => n.fadeColor = Color.red);
        Chain(look, sound, fade);
        Talk();
        Assert.Equal(blacksmith.transform.position + new Vector3(0, 2), GameCamera.Instance.targetTracker.Target.position);
        Assert.False(ScreenFader.Instance.IsFading);

        EngineLoop.RunFrames(31, Frame);
        Assert.True(ScreenFader.Instance.IsFading);
        Assert.Equal(Color.red, ScreenFader.Instance.FadeColor);
    }

    [Fact]
    public void G16_NpcsTriggerEachOtherFollowAndDie()
    {
        var wait = Step<FunctionNode_TalkToPlayer>();
        var follow = Step<FunctionNode_FollowAvatar>();
        Wire("listener", follow, "leader");
        Wire("self", follow, "follower");
        Chain(wait, follow);
        villager.role = graph;
        NewGraph();
        var trigger = Step<FunctionNode_Interactive>(n => n.offset = villager.transform.position - blacksmith.transform.position);
        var kill = Step<FunctionNode_Kill>();
        Wire("self", trigger, "actor");
        Wire("self", kill, "obj");
        Chain(trigger, kill);
        Talk();
        Assert.False(blacksmith);

        Walk(-1, 20);
        EngineLoop.RunFrames(15, Frame);
        Assert.Same(avatar, villager.Avatar.Leader);
        Assert.Equal(avatar.faction, villager.Avatar.faction);
    }

    [Fact]
    public void G17_InnRestHealsTheListenerAndPassesTime()
    {
        Chain(Step<FunctionNode_InnHeal>());
        avatar.hp = 10;
        float time = GameCamera.Instance.sunAndMoon.dayCycle.currentTime;
        Talk();
        EngineLoop.RunFrames(70, Frame);

        Assert.True(avatar.hp >= 60, "half the HP healed besides the lobby's regeneration");
        Assert.InRange(GameCamera.Instance.sunAndMoon.dayCycle.currentTime - time, 0.1f, 0.11f);
    }

    [Fact]
    public void G18_SapphiresAreGivenSavedAndCounted()
    {
        var gift = Step<FunctionNode_GiveSapphire>(n => n.sapphire = 3);
        Wire("listener", gift, "avatar");
        Chain(gift);
        Talk();
        EngineLoop.RunFrame(Frame);

        Assert.Equal(3, avatar.GetComponent<PlayerLocalDataStorage>().sapphire);
        Assert.Equal(3, SaveManager.Current.GetInt("Sapphire", 0));
        Assert.Equal("3", UIManager.Instance.GetElement<UI_SapphireIndicator>().valueText.text);
    }

    [Fact]
    public void G19_LoreIsUnlockedOnce()
    {
        LoreEntity lore = LoreDatabase.FindById("RabbitTownHistory");
        Chain(Step<FunctionNode_LoreActivate>(n => n.loreEntity = lore), Step<FunctionNode_LoreActivate>(n => n.loreEntity = lore));
        Talk();

        Assert.True(lore.CanBeViewed());
        Assert.Single(GameLogWriter.Instance.lines, line => line.Key.Contains("History of Rabbit Town"));
    }
}
