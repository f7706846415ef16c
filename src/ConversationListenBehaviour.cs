using UnityEngine;

/// <summary>
/// The listener side of a talk, one of the player prefab's parts that PlayerAvatar finds on its
/// object. Listen is called when an NPC (Speaker) starts talking to this player: for the local
/// player it opens the talking panel with the speaker's name and holds the avatar's input; its
/// answer is that panel, null for another player. StopListening undoes it when the talk ends and
/// gives the camera back to the player.
/// </summary>
public class ConversationListenBehaviour : MonoBehaviour
{
    public UnitAI_NewBasic Speaker { get; private set; }

    /// <summary>Whether this talk opened the local player's panel (the player may be replaced before it ends).</summary>
    bool openedPanel;

    bool IsLocal => GameCamera.Instance && GameCamera.Instance.Observer && GameCamera.Instance.Observer.gameObject == gameObject;

    public UI_TalkingPanel Listen(UnitAI_NewBasic speaker)
    {
        Speaker = speaker;
        if (!IsLocal)
        {
            return null;
        }
        openedPanel = true;
        PlayerInputController.Instance.BlockAvatarInput = true;
        UI_TalkingPanel panel = UIManager.Instance.GetElement<UI_TalkingPanel>();
        panel.Open(speaker.socialName.ToString());
        return panel;
    }

    public void StopListening()
    {
        Speaker = null;
        if (!openedPanel)
        {
            return;
        }
        openedPanel = false;
        PlayerInputController.Instance.BlockAvatarInput = false;
        UIManager.Instance.GetElement<UI_TalkingPanel>().Close();
        if (GameCamera.Instance.targetTracker)
        {
            GameCamera.Instance.targetTracker.ResetTempTarget();
        }
    }
}
