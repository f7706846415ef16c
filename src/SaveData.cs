using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Keyed values (bool, int, float, string) kept in a JSON file of the persistent data folder named
/// slot + extension. With backups, Save first keeps the previous file as slot + extension + ".1"
/// (older copies move up to backupCount), and Load falls back to the newest copy that reads when
/// the file itself does not.
/// </summary>
public class SaveData : ISaveData
{
    /// <summary>
    /// The extension of a profile file, the one Exists looks for.
    /// </summary>
    public const string ProfileExtension = ".sav";

    // Strings stay strings, even those that look like dates.
    private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

    private readonly bool useBackup;
    private readonly string extension;
    private readonly int backupCount;
    private Dictionary<string, object> values = new Dictionary<string, object>();

    public SaveData(bool useBackup, string extension, int backupCount)
    {
        this.useBackup = useBackup;
        this.extension = extension;
        this.backupCount = backupCount;
    }

    private static string PathOf(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    /// <summary>
    /// Whether the slot has a profile file.
    /// </summary>
    public static bool Exists(string slotName)
    {
        return File.Exists(PathOf(slotName + ProfileExtension));
    }

    /// <summary>
    /// Replaces the values with the slot's file (or, with backups, its newest readable copy).
    /// False, with no values, when none reads.
    /// </summary>
    public bool Load(string slotName)
    {
        values.Clear();
        string path = PathOf(slotName + extension);
        for (int i = 0; i <= (useBackup ? backupCount : 0); i++)
        {
            try
            {
                var read = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(i == 0 ? path : path + "." + i), ReadSettings);
                if (read != null)
                {
                    values = read;
                    return true;
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
            }
        }
        return false;
    }

    public void Save(string slotName)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        string path = PathOf(slotName + extension);
        if (useBackup && backupCount > 0 && File.Exists(path))
        {
            for (int i = backupCount - 1; i >= 1; i--)
            {
                if (File.Exists(path + "." + i))
                {
                    File.Copy(path + "." + i, path + "." + (i + 1), true);
                }
            }
            File.Copy(path, path + ".1", true);
        }
        File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
    }

    /// <summary>
    /// Deletes the slot's file, and its backup copies when backups is set.
    /// </summary>
    public void Delete(string slotName, bool backups)
    {
        string path = PathOf(slotName + extension);
        for (int i = 0; i <= (backups ? backupCount : 0); i++)
        {
            if (File.Exists(i == 0 ? path : path + "." + i))
            {
                File.Delete(i == 0 ? path : path + "." + i);
            }
        }
    }

    public bool HasKey(string key)
    {
        return values.ContainsKey(key);
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        return values.TryGetValue(key, out object value) ? System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        return values.TryGetValue(key, out object value) ? System.Convert.ToInt32(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public float GetFloat(string key, float defaultValue = 0f)
    {
        return values.TryGetValue(key, out object value) ? System.Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public string GetString(string key, string defaultValue = "")
    {
        return values.TryGetValue(key, out object value) ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
    }

    public void SetBool(string key, bool value)
    {
        values[key] = value;
    }

    public void SetInt(string key, int value)
    {
        values[key] = value;
    }

    public void SetFloat(string key, float value)
    {
        values[key] = value;
    }

    public void SetString(string key, string value)
    {
        values[key] = value;
    }

    /// <summary>
    /// Sets an int value (DeviceOptions["ScreenMode"] = idx).
    /// </summary>
    public int this[string key]
    {
        set { values[key] = value; }
    }
}
