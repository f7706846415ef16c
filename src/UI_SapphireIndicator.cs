/*
 * Shows the player's sapphire count and rewrites the text only when the value changes. Connect
 * reads PlayerLocalDataStorage and PlayerSpawner from the player object. It reveals the panel
 * through the CanvasGroup only when the EnableTowntreePortal destiny switch is on. Disconnect
 * clears both references, which pauses Update.
 */
using TMPro;
using UnityEngine;

public class UI_SapphireIndicator : UIBase, IUIPlayerSettable
{
    public TextMeshProUGUI valueText;

    private PlayerLocalDataStorage playerAvatar;
    private PlayerSpawner playerSpawner;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// -1 forces a text write on the first Update unless the stored count is itself -1.
    /// </summary>
    private int lastSapphireValue = -1;

    protected override void Awake()
    {
        base.Awake();
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void Update()
    {
        if (playerAvatar == null || playerSpawner == null) return;
        int currentSapphire = playerAvatar.GetSapphire();

        if (currentSapphire != lastSapphireValue)
        {
            lastSapphireValue = currentSapphire;
            valueText.text = currentSapphire.ToString();
        }
    }

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<PlayerLocalDataStorage>();
        playerSpawner = playerObject.GetComponent<PlayerSpawner>();
        if (SwitchManager.GetDestinySwitch("EnableTowntreePortal", false))
            Show();
    }

    public void Disconnect()
    {
        playerAvatar = null;
        playerSpawner = null;
    }

    public void Show()
    {
        canvasGroup.alpha = 1.0f;
    }
}
