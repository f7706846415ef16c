using UnityEngine;

/// <summary>
/// The game's time flow: Pause stops game time (a tutorial box is being read) and
/// ResetTimeScaleTo1 lets it run at normal speed again.
/// </summary>
public class GameTimeManager
{
    private static GameTimeManager instance;

    public static GameTimeManager Instance => instance ??= new GameTimeManager();

    /// <summary>The frame's time in real seconds, which a pause does not stop.</summary>
    public static float UnscaledDeltaTime => Time.unscaledDeltaTime;

    public void Pause()
    {
        Time.timeScale = 0f;
    }

    public void ResetTimeScaleTo1()
    {
        Time.timeScale = 1f;
    }
}
