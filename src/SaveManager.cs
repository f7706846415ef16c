using System;
using UnityEngine;

/// <summary>
/// The save of the selected profile slot, in two files. Current is the profile (slot.sav:
/// progress, switches, unlocks), written with backup copies; CurrentRun is the run in progress
/// (slot.tmp: seed, floors, mid-save), which CreateNewTMP replaces with a new run. Save writes both.
/// </summary>
public class SaveManager : SaveData
{
    private const int LatestSaveVersion = 1;

    public static string defaultSlotName = "SLOT1";

    public static SaveManager Current { get; private set; }
    public static SaveManager CurrentRun { get; private set; }

    /// <summary>
    /// The format version of the loaded profile: 1 for one saved by this build (or new), 0 for one
    /// saved before versions were stored.
    /// </summary>
    public static int SaveVersion { get; private set; }

    private readonly string slotName;

    private SaveManager(string slotName, bool profile)
        : base(profile, profile ? ProfileExtension : ".tmp", profile ? 20 : 0)
    {
        this.slotName = slotName;
    }

    /// <summary>
    /// Makes the slot current: its profile (a new one when the slot is empty) and its run (a new
    /// run when it has none that reads). False, changing nothing, when the profile does not read.
    /// </summary>
    public static new bool Load(string slotName)
    {
        var profile = new SaveManager(slotName, true);
        bool exists = Exists(slotName);
        if (exists && !((SaveData)profile).Load(slotName))
        {
            Debug.LogError("Cannot load save profile " + slotName);
            return false;
        }
        Current = profile;
        SaveVersion = exists ? profile.GetInt("SaveVersion", 0) : LatestSaveVersion;
        var run = new SaveManager(slotName, false);
        if (((SaveData)run).Load(slotName))
        {
            CurrentRun = run;
        }
        else
        {
            CreateNewTMP(slotName);
        }
        return true;
    }

    /// <summary>
    /// Starts a new, empty run for the slot with a new random Seed.
    /// </summary>
    public static void CreateNewTMP(string slotName)
    {
        CurrentRun = new SaveManager(slotName, false);
        CurrentRun.SetInt("Seed", new System.Random().Next());
    }

    /// <summary>
    /// Writes the profile (stamped with SaveDate) and the run. This build has no cloud storage, so
    /// the cloud flags change nothing.
    /// </summary>
    public static void Save(bool cloudSave = false, bool cloudSave_Advanced = false)
    {
        if (Current == null)
        {
            return;
        }
        Current.SetString("SaveDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        Current.SetInt("SaveVersion", LatestSaveVersion);
        Current.Save(Current.slotName);
        CurrentRun?.Save(CurrentRun.slotName);
    }

    /// <summary>
    /// Deletes the slot's profile and run files, and the profile's backup copies when
    /// includeBackups is set. A loaded Current stays in memory.
    /// </summary>
    public static void DeleteSavedFile(string slotName, bool includeBackups)
    {
        new SaveManager(slotName, true).Delete(slotName, includeBackups);
        new SaveManager(slotName, false).Delete(slotName, false);
    }
}
