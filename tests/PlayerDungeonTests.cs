/*
 * Boots the game and chooses the first profile for every test, then checks that the one local
 * avatar starts with its hp and MP, is the camera's observer and moves right under input. It also
 * checks that the run save names the lobby stage and that the avatar stands at the lobby floor's
 * start point.
 */
using UnityEngine;
using Xunit;

/// <summary>The player spawns as host and stands on the generated lobby floor.</summary>
public class PlayerDungeonTests : EngineTest
{
    readonly PlayerInputController input;

    public PlayerDungeonTests()
    {
        // Each fact gets a fresh instance, so the boot and profile choice run before every test
        // and the host and avatar already exist.
        Program.Boot();
        Program.ChooseProfile(1);
        input = PlayerInputController.Instance;
    }

    [Fact]
    public void PlayerSpawnsWithHpAndMpAndMovesByInput()
    {
        PlayerAvatar avatar = PlayerSpawner.MultiplayerList[0].PlayerAvatar;
        Assert.True(avatar.isLocalPlayer);
        Assert.Same(avatar, GameCamera.Instance.Observer);
        Assert.Equal(100f, avatar.hp);
        Assert.Equal(50f, avatar.MP);

        // Ninety frames pass before the start position is read, the same wait the lobby test uses
        // before it looks for the avatar's floor.
        EngineLoop.RunFrames(90, Frame);
        Vector3 start = avatar.transform.position;
        input.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(30, Frame);
        // Thirty frames of rightward input must carry the avatar more than one unit right, while
        // its height stays equal to three decimal places.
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
        // The avatar's floor is found by matching its current floor guid against the live floor
        // generators.
        FloorGenerator floor = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        Assert.StartsWith("RabbitTown_Square", floor.name);
        Assert.Equal(new Vector3(3, 4, 0), avatar.transform.position);
    }
}
