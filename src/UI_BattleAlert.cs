using UnityEngine;

/// <summary>
/// The alert that flashes when an ambush starts ("AmbushAlert"): it opens for showTime seconds,
/// then closes.
/// </summary>
public class UI_BattleAlert : UIBase
{
    public float showTime = 1.5f;
    private float shownTime;

    public void AmbushAlert()
    {
        shownTime = 0f;
        Open();
    }

    private void Update()
    {
        if (IsOpened && (shownTime += Time.unscaledDeltaTime) >= showTime)
        {
            Close();
        }
    }
}
