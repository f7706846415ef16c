using UnityEngine;

/// <summary>
/// The boss's name banner, open while a boss shows itself. Opened for an intro or a death that
/// can be skipped, it shows the skip guide unless it is the player's first sight of the scene.
/// </summary>
public class UI_BossPanel : UIBase
{
    public GameObject skipGuide;

    public void Open(bool skippable, bool isFirstCutScene = false)
    {
        Open();
        if (skipGuide)
        {
            skipGuide.SetActive(skippable && !isFirstCutScene);
        }
    }
}
