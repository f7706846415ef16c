using UnityEngine;

/// <summary>
/// The screen fade overlay of the UI root, which also carries the build flags: SampleBuild is the
/// sample build, whose title wipes save SLOT1 each time the profiles are listed.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    public bool SampleBuild;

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
