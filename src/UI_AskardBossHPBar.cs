using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Askard's HP bar: one bar a phase. The first shows from the start; PhaseUp (as a phase change
/// ends) shows the next one, which from then on follows Askard's HP.
/// </summary>
public class UI_AskardBossHPBar : UI_BossHPBar
{
    [Header("Askard")]
    public Image[] phaseBarImages = new Image[0];
    private int phase;

    public void PhaseUp()
    {
        if (phase + 1 >= phaseBarImages.Length)
            return;

        phaseBarImages[phase].gameObject.SetActive(false);
        phase++;
        hpBarImage = phaseBarImages[phase];
        hpBarImage.gameObject.SetActive(true);
    }
}
