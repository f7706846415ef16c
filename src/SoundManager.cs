using FMOD.Studio;
using UnityEngine;

/// <summary>
/// The game's music (Instance). CurrentPlayingBGM is the instance of the background music that
/// plays, an invalid handle when none does; StopBGM fades it out and lets it go.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    public EventInstance CurrentPlayingBGM { get; private set; }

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

    public void StopBGM()
    {
        if (CurrentPlayingBGM.isValid())
        {
            CurrentPlayingBGM.stop(STOP_MODE.ALLOWFADEOUT);
            CurrentPlayingBGM.release();
        }
        CurrentPlayingBGM = default;
    }
}
