/*
 * Builds cut-scene graphs in code, plays them through one CutScenePlayer, and checks what each
 * graph leaves behind in the game: glitch type, held input, UI panels, spawned effects and props,
 * sounds, save flags, buffs and lore. The constructor boots the game, chooses profile 1, runs 90
 * frames and then creates the player object that every test reuses. A test adds nodes to the graph
 * NewGraph made, links the step order from the entry node with Chain, feeds data inputs with Wire,
 * and calls Play, which hands the graph over and runs frames. The last two tests drive the game
 * itself instead, through the chapter 2 town's first visit and the jail key on a spawned floor.
 */
using System.Linq;
using FMOD.Studio;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using XNode;
using Xunit;

/// <summary>
/// Cut-scene graphs built as the editor saves them, played through a CutScenePlayer
/// as a trigger starts it, with the player on the lobby's square; and the two triggers on the floors
/// the start builds.
/// </summary>
public class CutSceneTests : EngineTest
{
    /// <summary>
    /// The profile 1 avatar; positions and the floor guid in later assertions are read from it.
    /// </summary>
    readonly PlayerAvatar avatar;
    /// <summary>
    /// Shared by every test in the class; Play sets its cutScene to whichever graph is current just
    /// before starting it.
    /// </summary>
    readonly CutScenePlayer player;
    /// <summary>
    /// Replaced by each NewGraph call, so nodes added after a NewGraph belong only to the new
    /// graph.
    /// </summary>
    CutSceneGraph graph;

    public CutSceneTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        // Ninety frames of 1/60 s let the booted start settle before the player object is built on
        // it.
        EngineLoop.RunFrames(90, Frame);
        player = new GameObject("CutScene").AddComponent<CutScenePlayer>();
        // Tests register extra actors, positions and lights by id in this component, and the Get
        // nodes look them up there.
        player.actors = player.gameObject.AddComponent<CutSceneActors>();
        NewGraph();
    }

    void NewGraph()
    {
        graph = ScriptableObject.CreateInstance<CutSceneGraph>();
        graph.name = "Test";
        // The entry node is added first, so it is always graph.nodes[0], which Chain relies on.
        graph.AddNode(typeof(CutSceneEntryNode));
    }

    T Add<T>(System.Action<T> set = null) where T : Node
    {
        // The node is added by type and cast back, and set runs only after it is in the graph, so
        // the fields set there are on the graph's own node.
        T node = (T)graph.AddNode(typeof(T));
        set?.Invoke(node);
        return node;
    }

    /// <summary>
    /// Ports are found by their field names, the output side through GetOutputPort and the input
    /// side through GetPort.
    /// </summary>
    static void Wire(Node from, string output, Node to, string input) => from.GetOutputPort(output).Connect(to.GetPort(input));

    /// <summary>Chains the steps from the entry node, each one's "to" into the next one's "from".</summary>
    void Chain(params CutSceneNode[] steps)
    {
        // Needs at least one step, because an empty array has no steps[0].
        Wire(graph.nodes[0], "to", steps[0], "from");
        // Chain(a, b, c) wires entry to a, a to b and b to c, each from the "to" port into the
        // "from" port.
        for (int i = 1; i < steps.Length; i++) Wire(steps[i - 1], "to", steps[i], "from");
    }

    /// <summary>The floor prefab spawned as DungeonManager.FloorAlloc does, with the player on it.</summary>
    GameObject Floor(string name)
    {
        GameObject floor = Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(0, 2000), Quaternion.identity);
        // The FloorData takes the prefab's name as both guid and name, so guid checks later
        // compare against that name.
        floor.GetComponent<FloorGenerator>().Connect(new FloorData { guid = name, name = name }, 7, 0, 0);
        NetworkServer.Spawn(floor);
        // Setting the avatar's current floor guid puts the player on this floor, and one frame
        // lets that take effect.
        avatar.NetworkcurrentFloorGuid = name;
        EngineLoop.RunFrame(Frame);
        return floor;
    }

    /// <summary>The duck merchant of Tower1's shop, an NPC found by its social id.</summary>
    UnitAI_NewBasic Merchant()
    {
        // Loading the shop floor first makes the merchant exist before the name lookup.
        Floor("Tower1_Shop");
        return UnitAI_NewBasic.FindByName("Merchant_Duck");
    }

    /// <summary>
    /// The ids used include PLAYER, a searchable prop id, an NPC name and a scene actor's id.
    /// </summary>
    CutSceneGetActorNode Actor(string id) => Add<CutSceneGetActorNode>(n => n.actorID = id);

    void Play(int frames = 60)
    {
        player.cutScene = graph;
        player.PlayCutScene();
        // Frames default to 60, which is one second at Frame.
        EngineLoop.RunFrames(frames, Frame);
    }

    /// <summary>
    /// Glitch nodes set this type, so reading it shows which glitch node, and so which branch, ran.
    /// </summary>
    static int Glitch => GameCamera.Instance.glitch.CurrentType;

    [Fact]
    public void StepsRunInOrderHoldingInputAndIfBranchesOnASwitch()
    {
        CutSceneIF branch = null;
        // The same graph shape is rebuilt and played twice, first with the switch on and then off.
        foreach (bool on in new[] { true, false })
        {
            NewGraph();
            var comment = Add<CutSceneCommentNode>();
            branch = Add<CutSceneIF>();
            var yes = Add<CutSceneGlitchNode>(n => n.type = 1);
            var no = Add<CutSceneGlitchNode>(n => n.type = 2);
            var wait = Add<CutSceneCreateFxTransformNode>(n => n.waitTime = 0.5f);
            Chain(comment, branch);
            // The switch getter is not in the step chain; the IF reads its value through the
            // criteria input.
            Wire(Add<CutSceneGetSwitch>(n => n.switchName = "CutSceneTest"), "switchValue", branch, "criteria");
            Wire(branch, "trueNode", yes, "from");
            Wire(branch, "falseNode", no, "from");
            // Both branches lead into the one 0.5 s wait node, so the scene is still running after
            // the ten frames Play runs.
            Wire(yes, "to", wait, "from");
            Wire(no, "to", wait, "from");
            SwitchManager.SetSwitch("CutSceneTest", on);
            Play(10);
            Assert.Same(player, CutScenePlayer.Current);
            Assert.True(PlayerInputController.Instance.BlockAvatarInput);
            // With the switch on the true branch sets glitch 1, and with it off the false branch
            // sets glitch 2.
            Assert.Equal(on ? 1 : 2, Glitch);
            // Thirty more frames make 40 in all, about 0.67 s, which is past the 0.5 s wait; after
            // that Current is cleared and input is no longer held.
            EngineLoop.RunFrames(30, Frame);
            Assert.Null(CutScenePlayer.Current);
            Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        }

        // IsFalse turns the branch round.
        branch.compare = CutSceneIF.Compare.IsFalse;
        // branch is the node from the second pass, where the switch is still off, so IsFalse sends
        // it down the true branch to glitch 1.
        Play(10);
        Assert.Equal(1, Glitch);
    }

    [Fact]
    public void ChoiceMenuWaitsForThePickAndGoesOnFromIt()
    {
        var ask = Add<CutSceneChoicePhaseNode>();
        Chain(ask);
        string[] labels = { "Chapter2Town_GoOn", "Chapter2Town_LookAround", "Interaction_JailKey" };
        // The buttons come out in rising y: LookAround at -50, JailKey at 0 and GoOn at 50, which
        // is the order asserted below.
        float[] ys = { 50, -50, 0 };
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            // The choice at index 1 is built inactive through its own flag, and the other two
            // start active.
            var choice = Add<CutSceneChoiceNode>(n => { n.choiceName = new LocalizedString(labels[index]); n.position = new Vector2(0, ys[index]); n.active = index != 1; });
            Wire(ask, "choices", choice, "fromSelector");
            // Each choice leads to glitch 10, 11 or 12, so the glitch read after a click shows
            // which choice was taken.
            var glitch = Add<CutSceneGlitchNode>(n => n.type = 10 + index);
            Wire(choice, "nextNode", glitch, "from");
        }
        var closed = Add<CutSceneGetDestinySwitch>(n => n.destinySwitchName = "CutSceneTestDoor");
        // The destiny switch getter feeds the active input of the last choice, the JailKey one,
        // and the test expects that button not interactable.
        Wire(closed, "switchValue", graph.nodes.OfType<CutSceneChoiceNode>().Last(), "active");
        UnitAI_NewBasic merchant = Merchant();
        // The merchant, fetched as an actor, is the menu's target, and the panel is expected at
        // the merchant's position.
        Wire(Actor("Merchant_Duck"), "actor", ask, "target");
        Play(120);

        UI_ConversationChoicePanel panel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        Assert.True(panel.IsOpened);
        Assert.Equal(merchant.transform.position, panel.transform.position);
        Button[] buttons = panel.content.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Look around the town", "Pick up the key", "Go on" }, buttons.Select(b => b.name));
        // Look around is switched off by its own flag, the key by its switch wired in.
        Assert.Equal(new[] { false, false, true }, buttons.Select(b => b.interactable));
        Assert.Same(player, CutScenePlayer.Current);

        // buttons[2] is Go on, which is choice index 0, so glitch 10 is expected next and the
        // scene ends.
        buttons[2].onClick.Invoke();
        EngineLoop.RunFrames(5, Frame);
        Assert.False(panel.IsOpened);
        Assert.Equal(10, Glitch);
        Assert.Null(CutScenePlayer.Current);
    }

    [Fact]
    public void GetNodesFindThePlayerAPropAnNpcAndTheScenesActors()
    {
        GameObject prop = new GameObject("Marked");
        prop.transform.position = new Vector3(20, 20);
        prop.AddComponent<TopdownActorRenderingMetadata>();
        // The prop gets the searchable id MarkedProp, which is how the second Get Actor node finds
        // it.
        prop.AddComponent<SearchablePositionProp>().searchID = "MarkedProp";
        TopdownActorRenderingMetadata extra = new GameObject("Extra").AddComponent<TopdownActorRenderingMetadata>();
        extra.transform.position = new Vector3(-20, 5);
        // Registered as a scene actor under the id Extra.
        player.actors.actors.Add(new CutSceneActor { actorID = "Extra", obj = extra });
        GameObject spot = new GameObject("Spot");
        spot.transform.position = new Vector3(0, -20);
        // Registered as a named position, which the Get Position node below looks up.
        player.actors.positions.Add(new CutScenePosition { positionID = "Spot", position = spot.transform });
        GameObject fx = Resources.Load<GameObject>("FX/EmptyFx");
        UnitAI_NewBasic merchant = Merchant();

        // Nobody matches no player, prop, NPC or actor, so its effect node is expected to create
        // no instance.
        string[] ids = { "PLAYER", "MarkedProp", "Merchant_Duck", "Extra", "Nobody" };
        // One effect node per id with no wait; ToArray runs the Select once, so each Add happens
        // exactly once and in the order of ids.
        var marks = ids.Select(id => Add<CutSceneCreateFxNode>(n => { n.fxPrefab = fx; n.waitTime = 0; })).ToArray();
        Chain(marks);
        for (int i = 0; i < ids.Length; i++) Wire(Actor(ids[i]), "actor", marks[i], "fxPosition");
        var atNpc = Add<CutSceneCreateFxTransformNode>(n => { n.fxPrefab = fx; n.waitTime = 0; });
        var atSpot = Add<CutSceneCreateFxTransformNode>(n => { n.fxPrefab = fx; n.waitTime = 0; });
        // marks[^1] is the Nobody node, and the chain goes on past it to the two transform-based
        // effect nodes.
        Wire(marks[^1], "to", atNpc, "from");
        Wire(atNpc, "to", atSpot, "from");
        Wire(Add<CutSceneGetNPCPositionNode>(n => n.socialID = "Merchant_Duck"), "positionTransform", atNpc, "fxPosition");
        Wire(Add<CutSceneGetPositionNode>(n => n.positionID = "Spot"), "positionTransform", atSpot, "fxPosition");
        Play(10);

        Vector3[] expected = { avatar.transform.position, prop.transform.position, merchant.transform.position, extra.transform.position };
        // The first four effects are expected at the avatar, the prop, the merchant and the Extra
        // actor.
        for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], marks[i].fxInstance.position);
        Assert.Null(marks[4].fxInstance);
        // The player's effect is parented under the floor whose guid is the avatar's current
        // floor.
        Assert.Equal(avatar.currentFloorGuid, marks[0].fxInstance.parent.GetComponent<FloorGenerator>().guid);
        Assert.Equal(merchant.transform.position, atNpc.fxInstance.position);
        // The Spot effect is parented to the registered spot transform itself.
        Assert.Same(spot.transform, atSpot.fxInstance.parent);
    }

    [Fact]
    public void ScreenCameraAndLightEffects()
    {
        Light2D light = new GameObject("Lamp").AddComponent<Light2D>();
        player.actors.lights.Add(new CutSceneLight { lightID = "Lamp", light = light });
        GameObject image = new GameObject("Memory");
        // With autoFadeIn off, the screen is expected to stay red after the fade, and FadeIn is
        // the last step of the chain.
        var fade = Add<CutSceneFadeScreenNode>(n => { n.fadeColor = Color.red; n.autoFadeIn = false; n.fadingSpeed = 10; });
        var flash = Add<CutSceneFlashNode>(n => n.color = Color.yellow);
        var glitch = Add<CutSceneGlitchNode>(n => n.type = 3);
        var lamp = Add<CutSceneControlLight2DNode>(n => { n.changeIntensity = true; n.intensity = 3; n.changeRange = true; n.range = 8; n.color = Color.blue; });
        var place = Add<CutScenePlaceIndicateNode>(n => { n.placeName = new LocalizedString("Place_GrasslandTown"); n.waitTime = 0; });
        var back = Add<CutSceneFlashbackNode>(n => { n.flashbackImagePrefabs = new[] { image }; n.fadeOutDuration = 0.5f; n.fadeInDuration = 0.5f; });
        var fadeIn = Add<CutSceneFadeInNode>(n => n.fadingSpeed = 10);
        Chain(fade, flash, glitch, lamp, place, back, fadeIn);
        // The lamp node changes the light that the Get Light node finds by the id registered
        // above.
        Wire(Add<CutSceneGetLightNode>(n => n.lightID = "Lamp"), "light", lamp, "targetLight");
        Play(20);

        Assert.Equal(Color.red, ScreenFader.Instance.FadeColor);
        Assert.True(UIManager.Instance.GetElement<UI_FlashScreen>().CurrentColor.a > 0);
        Assert.Equal(3, Glitch);
        Assert.Equal((3f, 8f, Color.white), (light.intensity, light.pointLightOuterRadius, light.color));
        UI_PlaceIndicator banner = UIManager.Instance.GetElement<UI_PlaceIndicator>();
        Assert.True(banner.IsOpened);
        // The place indicator shows the localized text of the Place_GrasslandTown key.
        Assert.Equal("Grassland Town", banner.placeText.text);
        Assert.True(UIManager.Instance.GetElement<UI_FlashbackScreen>().IsOpened);
        Assert.Same(player, CutScenePlayer.Current);

        // After 220 more frames, 240 in all or four seconds, the flashback screen is expected
        // closed and the scene over.
        EngineLoop.RunFrames(220, Frame);
        Assert.False(UIManager.Instance.GetElement<UI_FlashbackScreen>().IsOpened);
        Assert.Null(CutScenePlayer.Current);
    }

    [Fact]
    public void MusicAmbienceAndANamedSoundInstance()
    {
        // The same event reference is used by both the one-shot node and the named instance.
        FMODUnity.EventReference campfire = new FMODUnity.EventReference { Path = "event:/Campfire" };
        var bgm = Add<CutScenePlayBGMNode>(n => n.eventReference = new FMODUnity.EventReference { Path = "event:/Town" });
        var ambience = Add<CutScenePlayAmbienceNode>(n => n.eventReference = new FMODUnity.EventReference { Path = "event:/Wind" });
        var oneShot = Add<CutScenePlaySoundFxNodee>(n => n.path = campfire);
        // Starts a named sound instance at a target volume of 0.2.
        var play = Add<CutSceneInstanceSoundNode>(n => { n.soundEvent = campfire; n.targetVolume = 0.2f; });
        // Changes that instance's volume with a one second fade; after 35 frames the volume is
        // expected partway, between 0.3 and 0.9, and 40 frames later it is expected at 1.
        var fade = Add<CutSceneInstanceSoundNode>(n => { n.action = CutSceneInstanceSoundNode.SoundAction.ChangeVolume; n.useFade = true; n.fadeDuration = 1; });
        // Made in this graph but chained only into the later graph that NewGraph builds.
        var stop = Add<CutSceneInstanceSoundNode>(n => n.action = CutSceneInstanceSoundNode.SoundAction.Stop);
        Chain(bgm, ambience, oneShot, play, fade);
        Play(35);

        Assert.True(SoundManager.Instance.CurrentPlayingBGM.isValid());
        Assert.True(SoundManager.Instance.CurrentPlayingAmbience.isValid());
        // The instances sit in a private static dictionary read through reflection; because it is
        // static, the Stop in a later graph reaches the instance the first graph started.
        var instances = typeof(CutSceneInstanceSoundNode).GetField("soundInstances", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        EventInstance fire = ((System.Collections.Generic.Dictionary<string, EventInstance>)instances.GetValue(null))["CampFire"];
        fire.getVolume(out float volume, out _);
        Assert.InRange(volume, 0.3f, 0.9f);
        Assert.Same(player, CutScenePlayer.Current);

        EngineLoop.RunFrames(40, Frame);
        fire.getVolume(out volume, out _);
        Assert.Equal(1f, volume);
        NewGraph();
        Chain(stop);
        Play(5);
        fire.getPlaybackState(out PLAYBACK_STATE state);
        Assert.Equal(PLAYBACK_STATE.STOPPED, state);
    }

    /// <summary>What an avatar input of a graph is connected to: the avatar given.</summary>
    class AvatarOf : Node
    {
        [Output] public UnitAvatar avatar;
        /// <summary>
        /// Returns the avatar field whichever port is asked, which makes it a fixed avatar source
        /// for the emoji node.
        /// </summary>
        public override object GetValue(NodePort port) => avatar;
    }

    [Fact]
    public void EffectsPropsAndEmojisAppearAndPropsGo()
    {
        GameObject barrel = new GameObject("BarrelPrefab");
        // The merchant's avatar, which receives the emoji.
        UnitAvatar duck = Merchant().Avatar;
        var emoji = Add<CutSceneCreateEmojiNode>(n => { n.emoji = UnitAvatar.EEmoji.ComicSweat; n.waitTime = 0.1f; });
        // The barrel is placed 2 units above the point given and registered under the searchable
        // id Barrel, with no wait afterwards.
        var place = Add<CutSceneInstantiatePropNode>(n => { n.propPrefab = barrel; n.offset = new Vector3(0, 2); n.setSearchablePositionID = true; n.searchableID = "Barrel"; n.waitTimeAfterInstantiate = 0; });
        // The destroy node is only chained into the later graph.
        var destroy = Add<CutSceneDestroyPropNode>();
        var reward = Add<CutSceneEnemySpawnerSpawnRewardNode>();
        Chain(emoji, place, reward);
        Wire(Add<AvatarOf>(n => n.avatar = duck), "avatar", emoji, "avatar");
        // The prop's placement point comes from the PLAYER actor's position.
        Wire(Add<CutSceneGetActorPositionNode>(n => n.actorID = "PLAYER"), "positionTransform", place, "instantiatePosition");
        Play(20);

        Assert.Equal(UnitAvatar.EEmoji.ComicSweat, duck.CurrentEmoji);
        SearchablePositionProp prop = SearchablePositionProp.FindByGuid("Barrel");
        // Expected at the avatar's position plus the (0, 2) offset.
        Assert.Equal(avatar.transform.position + new Vector3(0, 2), prop.transform.position);
        Assert.Equal(avatar.currentFloorGuid, prop.transform.parent.GetComponent<FloorGenerator>().guid);

        NewGraph();
        Chain(destroy);
        // The Get Position node finds the placed barrel again by its searchable id and passes it
        // as the prop to destroy.
        Wire(Add<CutSceneGetPositionNode>(n => n.positionID = "Barrel"), "positionTransform", destroy, "propToDestroy");
        Play(5);
        // Compared with == null because a destroyed Unity object equals null through Unity's
        // overloaded operator even though the reference is not null.
        Assert.True(SearchablePositionProp.FindByGuid("Barrel") == null);
    }

    [Fact]
    public void TextCommandsReachTheSaveThePlayerAndTheUi()
    {
        // NoSuchCommand is an unknown command placed between known ones, and the Save after it is
        // still expected to run.
        string[] commands = { "ChangeChapter 2", "EarlyAccessEnd 3", "SteamAchievement FIRST_KEY", "NoSuchCommand", "Save" };
        Chain(commands.Select(c => Add<CutSceneCustomScript>(n => n.function = c)).ToArray());
        Play(2);
        // The scene is still running after two frames.
        Assert.Same(player, CutScenePlayer.Current);
        EngineLoop.RunFrames(40, Frame);

        Assert.Null(CutScenePlayer.Current);
        Assert.Equal(2, avatar.GetComponent<PlayerLocalDataStorage>().chapter);
        Assert.True(SaveManager.Current.GetBool("EarlyAccessPhase3"));
        UI_MessageBoxHolder popup = UIManager.Instance.GetElement<UI_MessageBoxHolder>();
        Assert.True(popup.IsOpened);
        // Loading SLOT1 and reading the flag again checks that the Save command wrote it.
        Assert.True(SaveManager.Load("SLOT1") && SaveManager.Current.GetBool("EarlyAccessPhase3"));

        // A phase already marked opens nothing again.
        popup.Close();
        // The same graph is played again after the popup is closed, and no popup is expected.
        Play(30);
        Assert.False(popup.IsOpened);
    }

    [Fact]
    public void SavedWeaponBuffAndLoreChangeThePlayer()
    {
        CharacterBuff ice = UnitDatabase.GetBuff("IceCrossbow");
        avatar.ApplyBuff(ice);
        // The saved weapon id is set before the graph runs, and the avatar's current weapon is
        // later expected to have id 1.
        SaveManager.Current.SetInt("StartingWeaponID", 1);
        LoreEntity lore = LoreDatabase.FindById("RabbitTownHistory");
        var equip = Add<CutSceneEquipSavedWeapon>();
        var remove = Add<CutSceneRemoveBuffNode>(n => n.buffID = "IceCrossbow");
        var learn = Add<CutSceneLoreActivateNode>(n => n.loreEntity = lore);
        Chain(equip, remove, learn);
        // The buff is removed from the actor found as PLAYER.
        Wire(Actor("PLAYER"), "actor", remove, "target");
        // The buff is on the avatar before the graph plays.
        Assert.NotNull(avatar.GetBuffInstanceByPrefab(ice));
        Play(60);

        Assert.Equal(1, avatar.GetComponent<WeaponControllerSimple>().currentWeapon.entityId);
        Assert.Null(avatar.GetBuffInstanceByPrefab(ice));
        Assert.True(lore.CanBeViewed());
    }

    [Fact]
    public void FirstVisitOfTheChapter2TownPlaysOnceWithItsChoice()
    {
        // The ferryman stands on the square once chapter 1 is completed in town; he marks the town's first visit and changes the race.
        Assert.Null(GameObject.Find("Ferryman"));
        SaveManager.Current.SetBool("DestinySwitch_Chapter1Complete", true);
        ((BratavexNetworkManager)NetworkManager.singleton).RestartGame(false, 0);
        // Ninety frames let the restarted game build its lobby again.
        EngineLoop.RunFrames(90, Frame);
        // Observer is the avatar after the restart; it is placed 0.7 units below the ferryman
        // before interact is pressed.
        InteractAt(GameCamera.Instance.Observer, UnitAI_NewBasic.FindByName("NPC_Ferryman").transform.position + new Vector3(0, -0.7f));
        GameObject.Find("Yes").GetComponent<Button>().onClick.Invoke();
        // Polls at most 300 frames, five seconds, until a cut scene becomes Current.
        for (int i = 0; i < 300 && CutScenePlayer.Current == null; i++) EngineLoop.RunFrame(Frame);
        // It starts once the new avatar stands on the gate, not while it is still being placed.
        CutScenePlayer town = CutScenePlayer.Current;
        // The running player sits under a floor whose guid equals the observer's current floor.
        Assert.Equal(town.transform.parent.GetComponent<FloorGenerator>().guid, GameCamera.Instance.Observer.currentFloorGuid);
        EngineLoop.RunFrames(150, Frame);

        Assert.False(SaveManager.Current.GetBool("FirstVisitChapter2Town", true));
        Assert.Equal("FirstVisitChapter2Town", town.cutScene.name);
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        UI_ConversationChoicePanel panel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        // Only two buttons are expected here, with no jail key choice among them.
        Assert.Equal(new[] { "Look around the town", "Go on" }, panel.content.GetComponentsInChildren<Button>().Select(b => b.name));
        GameObject.Find("Go on").GetComponent<Button>().onClick.Invoke();
        EngineLoop.RunFrames(60, Frame);
        Assert.Null(CutScenePlayer.Current);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
        // After Go on the place banner is expected open.
        Assert.True(UIManager.Instance.GetElement<UI_PlaceIndicator>().IsOpened);

        // Once played, the next visit plays nothing.
        EngineLoop.RunFrames(60, Frame);
        Assert.True(town.IsPlayable);
        Assert.Null(CutScenePlayer.Current);
    }

    [Fact]
    public void PickingUpTheJailKeyHidesItAndPlaysItsCutScene()
    {
        JailKey key = Floor("Tower1_Entrance").GetComponentInChildren<JailKey>();
        // The avatar is placed half a unit to the right of the key before pressing interact.
        InteractAt(avatar, key.transform.position + new Vector3(0.5f, 0));
        EngineLoop.RunFrames(5, Frame);

        // After the pickup the key's body renderer is expected hidden and its interactable
        // disabled.
        Assert.False(key.topdownActor.bodyRenderer.gameObject.activeSelf);
        Assert.False(key.interactable.enabled);
        Assert.Equal("JailKey", CutScenePlayer.Current.cutScene.name);
        Assert.True(PlayerInputController.Instance.BlockAvatarInput);
        EngineLoop.RunFrames(120, Frame);
        Assert.Null(CutScenePlayer.Current);
        Assert.False(PlayerInputController.Instance.BlockAvatarInput);
    }
}
