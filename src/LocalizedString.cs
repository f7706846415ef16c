using System;

/// <summary>
/// A text key set in the inspector; ToString gives its text from the table (Loc._).
/// </summary>
[Serializable]
public class LocalizedString
{
    public string key = "";

    public LocalizedString()
    {
    }

    public LocalizedString(string key)
    {
        this.key = key;
    }

    public override string ToString()
    {
        return Loc._(key);
    }
}
