using UnityEngine;

/// <summary>The red screen-edge flash shown when the player is hurt: Open shows it, and it closes itself after showTime.</summary>
public class UI_HitWarning : UIBase
{
    public float showTime = 0.5f;
    float remaining;

    public override void OnOpened()
    {
        remaining = showTime;
    }

    void Update()
    {
        if ((remaining -= Time.unscaledDeltaTime) <= 0f) Close();
    }
}
