/// <summary>
/// Keyed save values as the items' save hooks see them (SaveManager.CurrentRun).
/// </summary>
public interface ISaveData
{
    int GetInt(string key, int defaultValue = 0);
    void SetInt(string key, int value);
}
