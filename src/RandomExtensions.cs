/// <summary>
/// Draws from a seeded System.Random, so the same seed gives the same values.
/// </summary>
public static class RandomExtensions
{
    /// <summary>A number from min (inclusive) to max (exclusive).</summary>
    public static float GetFloat(this System.Random random, float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }
}
