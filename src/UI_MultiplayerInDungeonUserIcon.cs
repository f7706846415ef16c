using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player's row in the in-dungeon user list (UI_MultiplayerUserListPanel): the player's Steam
/// face and number; showPlayerInfoButton is shown for the other players.
/// </summary>
public class UI_MultiplayerInDungeonUserIcon : MonoBehaviour
{
    public TextMeshProUGUI userNameText;
    public RawImage faceImage;
    public GameObject showPlayerInfoButton;

    public void SetUser(UI_MultiplayerUserListPanel panel, PlayerSpawner spawner, Texture2D avatar, bool isHost, bool isMe)
    {
        userNameText.text = "P" + (spawner.currentPlayerIdx + 1);
        if (avatar)
        {
            faceImage.texture = avatar;
        }
        showPlayerInfoButton.SetActive(!isMe);
    }
}
