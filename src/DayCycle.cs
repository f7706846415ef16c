using UnityEngine;

/// <summary>
/// The time of day, currentTime from 0 to 1 (wrapping), advancing a full day in dayLength seconds.
/// The light colour is white unless a custom colour is set, which it fades to over the given time
/// (or takes at once) until ResetCustomLightColor fades it back.
/// </summary>
public class DayCycle : MonoBehaviour
{
    [Range(0f, 1f)] public float currentTime = 0.3f;
    public float dayLength = 1200f;

    public Color LightColor { get; private set; } = Color.white;
    Color goalColor = Color.white;
    float fadeSpeed = float.MaxValue;

    public void SetCurTime(float time)
    {
        currentTime = Mathf.Repeat(time, 1f);
    }

    public void AddTime(float time)
    {
        SetCurTime(currentTime + time);
    }

    public void SetCustomLightColor(Color color, bool immediately, float fadeTime)
    {
        goalColor = color;
        fadeSpeed = fadeTime > 0f ? 1f / fadeTime : float.MaxValue;
        if (immediately) LightColor = color;
    }

    public void ResetCustomLightColor()
    {
        goalColor = Color.white;
    }

    void Update()
    {
        if (dayLength > 0f) AddTime(Time.deltaTime / dayLength);
        float step = fadeSpeed * Time.deltaTime;
        Color c = LightColor;
        LightColor = new Color(Mathf.MoveTowards(c.r, goalColor.r, step), Mathf.MoveTowards(c.g, goalColor.g, step),
            Mathf.MoveTowards(c.b, goalColor.b, step), Mathf.MoveTowards(c.a, goalColor.a, step));
    }
}
