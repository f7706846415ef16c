using System.Collections.Generic;

/// <summary>
/// Random picks, shuffles and out-of-range-safe index reads on arrays and lists. The overloads
/// that take a System.Random draw from it, so the same seed gives the same result.
/// </summary>
public static class ArrayExtensions
{
    /// <summary>
    /// What SafeRandomAccess does with an index outside the list: clamp it to the ends, or wrap
    /// it around.
    /// </summary>
    public enum ERandomAccessType
    {
        Clamp,
        Repeat
    }

    /// <summary>
    /// A random element (UnityEngine.Random), or the default value when the list is empty.
    /// </summary>
    public static T GetRandom<T>(this IList<T> list)
    {
        return list == null || list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random element drawn from random, or the default value (no draw) when the list is empty.
    /// </summary>
    public static T GetRandom<T>(this IList<T> list, System.Random random)
    {
        return list == null || list.Count == 0 ? default : list[random.Next(0, list.Count)];
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle in place, drawing from random.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, System.Random random)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            Swap(list, i, random.Next(0, i + 1));
        }
    }

    /// <summary>
    /// The element at index, with an index outside the list clamped or wrapped; the default value
    /// when the list is empty.
    /// </summary>
    public static T SafeRandomAccess<T>(this IList<T> list, int index = 0, ERandomAccessType accessType = ERandomAccessType.Clamp)
    {
        if (list == null || list.Count == 0)
            return default;
        if (accessType == ERandomAccessType.Repeat)
            index = (index % list.Count + list.Count) % list.Count;
        else
            index = index < 0 ? 0 : index >= list.Count ? list.Count - 1 : index;
        return list[index];
    }

    static void Swap<T>(IList<T> list, int a, int b)
    {
        (list[a], list[b]) = (list[b], list[a]);
    }
}
