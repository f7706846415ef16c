using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's achievements: an achievement is unlocked once, by its id.
/// </summary>
public static class AchievementManager
{
    private static readonly HashSet<string> unlocked = new HashSet<string>();

    public static void UnlockAchievement(string id)
    {
        if (unlocked.Add(id))
        {
            Debug.Log($"Achievement unlocked: {id}");
        }
    }
}
