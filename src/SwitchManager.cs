/// <summary>
/// The game's switches, by name. A switch (GetSwitch/SetSwitch) belongs to the run and is kept in
/// the run save (SaveManager.CurrentRun, key "Switch_" + name); a destiny switch belongs to the save
/// profile and outlives the runs (SaveManager.Current, key "DestinySwitch_" + name). An unset
/// switch reads as the fallback. SetDestinySwitch with notify shows the switch's name from
/// SwitchDatabase as a system message when it turns on.
/// </summary>
public static class SwitchManager
{
    public static bool GetSwitch(string key, bool fallback = false)
    {
        return SaveManager.CurrentRun.GetBool("Switch_" + key, fallback);
    }

    public static void SetSwitch(string key, bool value)
    {
        SaveManager.CurrentRun.SetBool("Switch_" + key, value);
    }

    public static bool GetDestinySwitch(string key, bool fallback = false)
    {
        return SaveManager.Current.GetBool("DestinySwitch_" + key, fallback);
    }

    public static void SetDestinySwitch(string key, bool value, bool notify = true)
    {
        bool turnedOn = value && !GetDestinySwitch(key);
        SaveManager.Current.SetBool("DestinySwitch_" + key, value);
        if (notify && turnedOn && UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(SwitchDatabase.GetName(key));
        }
    }
}
