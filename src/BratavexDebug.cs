using UnityEngine;

/// <summary>
/// The game's own log: hands messages on to Debug.
/// </summary>
public static class BratavexDebug
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
