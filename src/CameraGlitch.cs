using UnityEngine;

/// <summary>The camera's glitch effect: Play shows glitch pattern type for the effect's duration.</summary>
public class CameraGlitch : MonoBehaviour
{
    public float duration = 0.6f;

    /// <summary>The pattern shown now, or -1 when no glitch plays.</summary>
    public int CurrentType { get; private set; } = -1;
    float remaining;

    public void Play(int type)
    {
        CurrentType = type;
        remaining = duration;
    }

    void Update()
    {
        if (CurrentType >= 0 && (remaining -= Time.unscaledDeltaTime) <= 0f) CurrentType = -1;
    }
}
