/*
 * Shows a sample build's remaining time as mm:ss while a player is connected. Connect stores the
 * player's PlayerAvatar and opens the panel only in a sample build. Disconnect clears the player,
 * which stops Update from refreshing the text.
 */
using TMPro;
using UnityEngine;

public class UI_SampleDemoBuildTimer : UIBase, IUIPlayerSettable
{
    public TextMeshProUGUI timerText;

    private PlayerAvatar playerAvatar;

    private void Update()
    {
        if (playerAvatar && ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            int remainingTime = Mathf.FloorToInt(ScreenFader.Instance.SampleDemoBuildTime - playerAvatar.sampleDemoBuildTimer);

            // 125 seconds left gives 2 and 5, shown as 02:05.
            int min = remainingTime / 60;
            int sec = remainingTime % 60;
            timerText.text = string.Format("{0:00}:{1:00}", min, sec);
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerAvatar>();

        if (ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            Open();
        }
    }

    public void Disconnect()
    {
        playerAvatar = null;
    }
}
