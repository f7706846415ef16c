/// <summary>
/// A flag that several owners can turn away from its default at once: each SetValue(!default)
/// adds one request, each SetValue(default) takes one back, and the flag keeps the other value
/// while any request is left.
/// </summary>
public class NestedBoolean
{
    private readonly bool defaultValue;
    private int count;

    public NestedBoolean(bool defaultValue)
    {
        this.defaultValue = defaultValue;
    }

    /// <summary>A new flag that is true by default.</summary>
    public static NestedBoolean True => new NestedBoolean(true);
    /// <summary>A new flag that is false by default.</summary>
    public static NestedBoolean Default => new NestedBoolean(false);

    public void SetValue(bool value)
    {
        if (value != defaultValue)
        {
            count++;
        }
        else if (count > 0)
        {
            count--;
        }
    }

    public bool IsTrue()
    {
        return count > 0 ? !defaultValue : defaultValue;
    }

    public bool IsFalse()
    {
        return !IsTrue();
    }
}
