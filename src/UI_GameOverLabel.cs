/// <summary>
/// The label over the screen once the local player's death ends the game.
/// </summary>
public class UI_GameOverLabel : UIBase
{
}
