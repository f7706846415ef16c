using UnityEngine;

/// <summary>
/// The full-screen flash of the UI root: Flash shows color over the screen (its alpha the
/// strength) and fades it out over time seconds, in game time (SCALED) or real time (UNSCALED).
/// SetWaitTime holds it at full strength that long first. CurrentColor is what covers the screen
/// now; the object hides once the flash is gone.
/// </summary>
public class UI_FlashScreen : MonoBehaviour
{
    public Color CurrentColor { get; private set; } = Color.clear;

    Color flashColor;
    float duration;
    float elapsed;
    float waitTime;
    EFlashScreenTImeType timeType;

    public void Flash(Color color, float time, EFlashScreenTImeType timeType = EFlashScreenTImeType.SCALED)
    {
        flashColor = color;
        duration = time;
        elapsed = 0f;
        waitTime = 0f;
        this.timeType = timeType;
        CurrentColor = color;
        gameObject.SetActive(true);
    }

    public void SetWaitTime(float time)
    {
        waitTime = time;
    }

    void Update()
    {
        elapsed += timeType == EFlashScreenTImeType.UNSCALED ? Time.unscaledDeltaTime : Time.deltaTime;
        float remaining = duration > 0f ? 1f - Mathf.Clamp01((elapsed - waitTime) / duration) : 0f;
        CurrentColor = new Color(flashColor.r, flashColor.g, flashColor.b, flashColor.a * remaining);
        if (remaining <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}
