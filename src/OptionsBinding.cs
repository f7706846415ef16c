using System;
using UnityEngine;

/// <summary>
/// The player's options (Options, in Options.cfg: selected profile, effects, colour-blind mode,
/// audio) and this device's settings (DeviceOptions, in DeviceOptions.cfg: screen mode), both read
/// on Awake from the persistent data folder. Save writes them and raises OnOptionsChanged.
/// </summary>
public class OptionsBinding : MonoBehaviour
{
    public static OptionsBinding Instance { get; private set; }

    public SaveData Options { get; private set; }
    public SaveData DeviceOptions { get; private set; }

    public event Action OnOptionsChanged;

    private void Awake()
    {
        Instance = this;
        Options = new SaveData(false, ".cfg", 0);
        Options.Load("Options");
        DeviceOptions = new SaveData(false, ".cfg", 0);
        DeviceOptions.Load("DeviceOptions");
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void Save()
    {
        Options.Save("Options");
        DeviceOptions.Save("DeviceOptions");
        OnOptionsChanged?.Invoke();
    }
}
