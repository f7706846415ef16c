using UnityEngine;

/// <summary>
/// One camera shake made by CameraTargetTracker.CreateCameraShaking: its offset fades from the
/// amplitude to nothing over the duration (an Impact swings along the amplitude, a Continous one
/// trembles at random within it), scaled by power; without a duration (0 or less) it keeps its
/// full amplitude. Deactivate ends it.
/// </summary>
public class ShakeCamera
{
    public readonly Vector3 origin;
    public readonly EShakeCameraType type;
    public readonly Vector2 amplitude;
    public readonly float duration;
    public readonly float power;
    float elapsed;

    public bool IsActive { get; private set; } = true;

    public ShakeCamera(Vector3 origin, EShakeCameraType type, Vector2 amplitude, float duration, float power)
    {
        this.origin = origin;
        this.type = type;
        this.amplitude = amplitude;
        this.duration = duration;
        this.power = power;
    }

    /// <summary>Advances the shake and gives its offset now; zero once it is over.</summary>
    public Vector2 Update(float deltaTime)
    {
        if (!IsActive) return Vector2.zero;
        elapsed += deltaTime;
        if (duration > 0f && elapsed >= duration)
        {
            IsActive = false;
            return Vector2.zero;
        }
        float fade = (duration > 0f ? 1f - elapsed / duration : 1f) * power;
        if (type == EShakeCameraType.Impact)
            return amplitude * Mathf.Cos(elapsed * Mathf.PI * 20f) * fade;
        return new Vector2(amplitude.x * Random.Range(-1f, 1f), amplitude.y * Random.Range(-1f, 1f)) * fade;
    }

    public void Deactivate()
    {
        IsActive = false;
    }
}
