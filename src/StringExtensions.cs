/// <summary>
/// Checks on text called as its own methods.
/// </summary>
public static class StringExtensions
{
    public static bool IsNullOrWhiteSpace(this string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }
}
