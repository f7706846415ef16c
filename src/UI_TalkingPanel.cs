using TMPro;

/// <summary>
/// The panel open while the local player listens to an NPC: it shows the speaker's name.
/// </summary>
public class UI_TalkingPanel : UIBase
{
    public TextMeshProUGUI speakerNameText;

    public void Open(string speakerName)
    {
        speakerNameText.text = speakerName;
        Open();
    }
}
