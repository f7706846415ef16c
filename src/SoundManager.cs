using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The game's music (Instance). CurrentPlayingBGM is the instance of the background music that
/// plays, an invalid handle when none does; PlayBGM starts an event as the music in place of the
/// one before, StopBGM fades it out and lets it go.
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

    public void PlayBGM(EventReference bgm)
    {
        StopBGM();
        CurrentPlayingBGM = RuntimeManager.CreateInstance(bgm);
        CurrentPlayingBGM.start();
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
