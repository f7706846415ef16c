using UnityEngine;

/// <summary>
/// The screen fade overlay of the UI root, which also carries the build flags: SampleBuild is the
/// sample build, whose title wipes save SLOT1 each time the profiles are listed; DemoBuild is the
/// demo build, which makes no advanced cloud save and ends at the demo's last stage. A sample build's
/// session ends after SampleDemoBuildTime seconds; IsTestMode lifts the demo end and the
/// in-dungeon limits for testing.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    public bool SampleBuild;
    public float SampleDemoBuildTime = 1800f;
    public bool DemoBuild;
    public bool IsTestMode;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
