using UnityEngine;

/// <summary>
/// The game camera (Instance). Observer is the local player's avatar, which the camera follows
/// through targetTracker and from whose point of view the game is seen; the camera also carries
/// the screen effects (glitch, radial distortion), the day cycle (sunAndMoon) and the ambient
/// light colour.
/// </summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera Instance { get; private set; }

    public PlayerAvatar Observer;
    public CameraTargetTracker targetTracker;
    public CameraGlitch glitch;
    public RadialDistortion radialDistortion;
    public SunAndMoon sunAndMoon;

    public Color AmbientLightColor { get; private set; } = Color.white;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetCameraAmbientLightColor(Color color)
    {
        AmbientLightColor = color;
    }
}
