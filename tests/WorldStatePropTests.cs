/*
 * Boots a profile and checks, frame by frame, how props on the lobby square and on spawned floors
 * respond to save data, switches, the avatar's position and the BGM. Checks on the square read
 * Transforms by child path and set state through SaveManager, SwitchManager or the avatar, then
 * run frames so the props can react. Other floors are spawned at x 2000, away from the square.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>Story and world state props, sound zones, cosmetics and animation helpers on the table's floors.</summary>
public class WorldStatePropTests : EngineTest
{
    readonly PlayerAvatar avatar;

    public WorldStatePropTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        // The 90 frames let the lobby square settle before any check reads it.
        EngineLoop.RunFrames(90, Frame);
    }

    /// <summary>
    /// Found by name prefix, so this works on the spawned clone's name.
    /// </summary>
    static Transform Square => FloorGenerator.FloorGenerators.Find(f => f.name.StartsWith("RabbitTown_Square")).transform;

    /// <summary>A floor of the table spawned away from the lobby, as the dungeon spawns one.</summary>
    static Transform SpawnFloor(string name)
    {
        // Unlike WorldPropTests.Floor, this spawns the floor without connecting it or requesting
        // generation.
        GameObject floor = Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(2000, 0), Quaternion.identity);
        NetworkServer.Spawn(floor);
        EngineLoop.RunFrame(Frame);
        return floor.transform;
    }

    /// <summary>
    /// Throws if there is nothing at the path, so a missing child fails the check.
    /// </summary>
    static bool Shown(Transform t, string path) => t.Find(path).gameObject.activeSelf;

    [Fact]
    public void LobbyPropsFollowChapterDayTimeQuestsAndHardModeAsTheyChange()
    {
        Assert.True(Square.Find("Chapter1Banner") != null);
        Assert.True(Square.Find("Chapter2Statue") == null);
        Assert.False(Shown(Square, "StreetLamp/Light"));
        Assert.False(Shown(Square, "HardModeGate/Portal"));
        Assert.True(Shown(Square, "WorkshopNotice/Notice"));
        Assert.True(Shown(Square, "Workshop/Closed/Boards"));

        // Once these quest flags, the hard mode stat and the quest progress are set, 70 frames
        // bring the opened workshop, which has an enabled collider, and the hard mode portal. The
        // notice and the boards are hidden.
        SaveManager.Current.SetBool("DestinyQuest_10_Cleared", true);
        SaveManager.Current.SetBool("DestinyQuest_12_Cleared", true);
        avatar.AddCustomStatUnsafe("HARDMODEUNLOCK", 1);
        avatar.localDataStorage.mainQuestProgress = 5;
        EngineLoop.RunFrames(70, Frame);

        Assert.True(Shown(Square, "Workshop/Opened/Door"));
        Assert.False(Shown(Square, "Workshop/Closed/Boards"));
        Assert.True(Square.Find("Workshop/Opened").GetComponent<Collider2D>().enabled);
        Assert.False(Shown(Square, "WorkshopNotice/Notice"));
        Assert.True(Shown(Square, "HardModeGate/Portal"));
    }

    [Fact]
    public void ArkFrontStaysHiddenUntilItsSwitchesAreSet()
    {
        Transform ark = SpawnFloor("Tower1_Battle2").Find("ArkFront");
        Assert.True(Shown(ark, "Pit") && Shown(ark, "Ark"));
        Assert.False(Shown(ark, "TempFill") || Shown(ark, "Door") || Shown(ark, "Portal"));

        // The first switch swaps the pit and the ark for the temporary fill, the temporary door
        // and the portal.
        SwitchManager.SetSwitch("ArkFillTheHole", true);
        EngineLoop.RunFrames(20, Frame);
        Assert.True(Shown(ark, "TempFill") && Shown(ark, "TempDoor") && Shown(ark, "Portal"));
        Assert.False(Shown(ark, "Pit") || Shown(ark, "Ark") || Shown(ark, "Door"));

        // The destiny switch then shows the real door in place of the temporary pieces. The portal
        // stays.
        SwitchManager.SetDestinySwitch("FillTheCliffClear", true);
        EngineLoop.RunFrames(20, Frame);
        Assert.True(Shown(ark, "Door") && Shown(ark, "Portal"));
        Assert.False(Shown(ark, "TempFill") || Shown(ark, "TempDoor"));
    }

    [Fact]
    public void SoundZonesPlayWhenTheAvatarEnters()
    {
        StudioEventEmitter birds = Square.Find("BirdSong").GetComponent<StudioEventEmitter>();
        Assert.False(birds.IsPlaying());
        // Moving right for 60 frames takes the avatar into the birdsong zone. Input is reset to
        // zero afterwards.
        PlayerInputController.Instance.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(60, Frame);
        PlayerInputController.Instance.moveAction.Set(Vector2.zero);
        Assert.True(birds.IsPlaying());

        StudioEventEmitter snapshot = SpawnFloor("Tower1_Shop").Find("QuietZone").GetComponent<StudioEventEmitter>();
        // Inside the quiet zone, the snapshot only plays once BGM is playing. It stops again when
        // the avatar goes back to the lobby.
        avatar.ReqSetPosition(new Vector3(2003, 4), true);
        EngineLoop.RunFrames(40, Frame);
        Assert.False(snapshot.IsPlaying());
        SoundManager.Instance.PlayBGM(new EventReference { Path = "event:/BGM/Tower" });
        EngineLoop.RunFrames(40, Frame);
        Assert.True(snapshot.IsPlaying());
        avatar.ReqSetPosition(new Vector3(3, 4), true);
        EngineLoop.RunFrames(40, Frame);
        Assert.False(snapshot.IsPlaying());
    }

    [Fact]
    public void WallFadesCrownFollowsAndGrassLands()
    {
        SpriteRenderer wall = Square.Find("HouseWall").GetComponent<SpriteRenderer>();
        Assert.Equal(1f, wall.color.a);
        avatar.ReqSetPosition(new Vector3(10, 7), true);
        EngineLoop.RunFrames(30, Frame);
        // At (10, 7) the wall fades to about half alpha, checked to one decimal place.
        Assert.Equal(0.5f, wall.color.a, 1);

        CrownOfPride crown = Object.Instantiate(Resources.Load<GameObject>("Prop/CrownOfPride")).GetComponent<CrownOfPride>();
        NetworkServer.Spawn(crown.gameObject);
        crown.SetOwner(avatar);
        EngineLoop.RunFrames(60, Frame);
        // After 60 frames the crown sits at the avatar's position plus its offset.
        Assert.True(Vector3.Distance(crown.transform.position, avatar.transform.position + crown.offset) < 0.01f);
        crown.CreateCriticalSwing();
        Assert.True(crown.criticalSoundEvent.IsPlaying());

        Transform grass = Object.Instantiate(Resources.Load<GameObject>("FX/GrassParticle"), Square).transform;
        // Raised off the ground, the grass animator runs. Once it is at local zero, the animator
        // turns off.
        grass.localPosition = new Vector3(0, 1);
        EngineLoop.RunFrames(2, Frame);
        Assert.True(grass.GetComponent<Animator2D_SpriteRenderer>().enabled);
        grass.localPosition = Vector3.zero;
        EngineLoop.RunFrame(Frame);
        Assert.False(grass.GetComponent<Animator2D_SpriteRenderer>().enabled);
    }

    [Fact]
    public void AnimationHelpersStepTheirFramesAndHideAfterOneShot()
    {
        Assert.False(Shown(Square, "StartingFountain/Splash"));
        Sprite water = Square.Find("StartingFountain/Water").GetComponent<SpriteRenderer>().sprite;
        Sprite cookie = Square.Find("StreetLamp").GetComponent<UnityEngine.Rendering.Universal.Light2D>().lightCookieSprite;
        // Within three frames both the fountain water and the lamp's light cookie move to another
        // sprite.
        EngineLoop.RunFrames(3, Frame);
        Assert.NotSame(water, Square.Find("StartingFountain/Water").GetComponent<SpriteRenderer>().sprite);
        Assert.NotSame(cookie, Square.Find("StreetLamp").GetComponent<UnityEngine.Rendering.Universal.Light2D>().lightCookieSprite);

        UI_ReusableSpriteFX fx = Object.Instantiate(Resources.Load<GameObject>("UI/ReusableFx")).GetComponent<UI_ReusableSpriteFX>();
        EngineLoop.RunFrames(3, Frame);
        // The effect hides itself when it is not in use. Activate shows it, and it hides again
        // within three frames.
        Assert.False(fx.gameObject.activeSelf);
        fx.Activate();
        Assert.True(fx.gameObject.activeSelf);
        EngineLoop.RunFrames(3, Frame);
        Assert.False(fx.gameObject.activeSelf);
    }
}
