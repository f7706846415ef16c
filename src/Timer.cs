using System;
using UnityEngine;

/// <summary>
/// Counts elapsed seconds up to `time`. AddTimer and Update add time; Check, and Update, report the
/// timer due once the elapsed time reaches `time`. With init (the default) the Update that reports
/// it due also restarts it from zero, so the timer repeats; without init it stays due until Ratio
/// or SetTimer sets it back. Ratio is the elapsed share of `time`: 1 (or more) is due, and setting
/// Ratio to 1 makes the next Update report due at once.
/// </summary>
[Serializable]
public class Timer
{
    [SerializeField] private float duration;
    [SerializeField] private float elapsed;
    [SerializeField] private bool init;
    [SerializeField] private bool useFactor;

    /// <param name="init">Update restarts the timer when it reports it due.</param>
    /// <param name="runImmediately">The timer starts due.</param>
    /// <param name="randomizeInitTime">The timer starts at a random point of its period.</param>
    /// <param name="useFactor">Changing `time` keeps the elapsed share (Ratio) rather than the
    /// elapsed seconds.</param>
    public Timer(float time, bool init = true, bool runImmediately = false, bool randomizeInitTime = false, bool useFactor = true)
    {
        duration = time;
        this.init = init;
        this.useFactor = useFactor;
        if (runImmediately)
        {
            elapsed = time;
        }
        else if (randomizeInitTime)
        {
            elapsed = UnityEngine.Random.Range(0f, time);
        }
    }

    /// <summary>
    /// The period in seconds.
    /// </summary>
    public float time
    {
        get { return duration; }
        set
        {
            if (useFactor && duration > 0f)
            {
                elapsed = elapsed / duration * value;
            }
            duration = value;
        }
    }

    public float Ratio
    {
        get { return duration > 0f ? elapsed / duration : 1f; }
        set { elapsed = value * duration; }
    }

    /// <summary>
    /// Adds deltaTime (none when omitted) and tells whether the timer is due; with init, a due
    /// timer restarts from zero.
    /// </summary>
    public bool Update(float deltaTime = 0f)
    {
        elapsed += deltaTime;
        if (elapsed < duration)
        {
            return false;
        }
        if (init)
        {
            elapsed = 0f;
        }
        return true;
    }

    /// <summary>
    /// Adds time without restarting the timer.
    /// </summary>
    public void AddTimer(float deltaTime)
    {
        elapsed += deltaTime;
    }

    /// <summary>
    /// Sets the elapsed seconds (zero when omitted).
    /// </summary>
    public void SetTimer(float value = 0f)
    {
        elapsed = value;
    }

    public float GetTimer()
    {
        return elapsed;
    }

    public bool Check()
    {
        return elapsed >= duration;
    }
}
