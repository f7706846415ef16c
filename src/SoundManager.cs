using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The game's music (Instance). CurrentPlayingBGM is the instance of the background music that
/// plays, an invalid handle when none does; PlayBGM starts an event as the music in place of the
/// one before, StopBGM fades it out and lets it go. PlayAmbience starts an event as the place's
/// ambient sound (CurrentPlayingAmbience) in place of the one before.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    public EventInstance CurrentPlayingBGM { get; private set; }
    public EventInstance CurrentPlayingAmbience { get; private set; }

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

    public void PlayAmbience(EventReference ambience)
    {
        if (CurrentPlayingAmbience.isValid())
        {
            CurrentPlayingAmbience.stop(STOP_MODE.ALLOWFADEOUT);
            CurrentPlayingAmbience.release();
        }
        CurrentPlayingAmbience = RuntimeManager.CreateInstance(ambience);
        CurrentPlayingAmbience.start();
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
