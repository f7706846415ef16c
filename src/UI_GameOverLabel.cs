/// <summary>
/// The label over the screen once the death of the whole party ends the game: Leave (its button's
/// click) tells the host that the local player is ready to leave the run; once all are, the host
/// restarts the game.
/// </summary>
public class UI_GameOverLabel : UIBase
{
    public void Leave()
    {
        GameCamera.Instance.Observer.localDataStorage.CmdSetReadyToLeave();
        Close();
    }
}
