using System;

/// <summary>
/// A one-shot flag, like an animator trigger: SetValue(true) arms it, and IsTriggered reports it
/// once and clears it. SetValue(false) disarms it unread.
/// </summary>
[Serializable]
public class Trigger
{
    private bool value;

    public Trigger(bool value = false)
    {
        this.value = value;
    }

    public void SetValue(bool value)
    {
        this.value = value;
    }

    public bool IsTriggered()
    {
        if (!value)
        {
            return false;
        }
        value = false;
        return true;
    }
}
