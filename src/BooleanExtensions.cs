/// <summary>
/// IsTrue / IsFalse on a flag, and on a counter used as a flag (like canBeTarget), which is
/// true while above 0.
/// </summary>
public static class BooleanExtensions
{
    public static bool IsTrue(this bool value) => value;

    public static bool IsFalse(this bool value) => !value;

    public static bool IsTrue(this sbyte counter) => counter > 0;

    public static bool IsFalse(this sbyte counter) => counter <= 0;
}
