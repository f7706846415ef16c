using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a spawn entry makes (UnitDatabase.GetSpawnEntity by its name): one of its unit prefabs,
/// the entrance it makes (apperance), the share of its HP that super armor takes, and for units
/// that may carry a social identity the names and greetings they draw from.
/// </summary>
public class AvatarSpawnEntity : ScriptableObject
{
    public GameObject[] spawnTargets = new GameObject[0];
    public AvatarSpawn_Apperance apperance;
    public int superArmorPercent;
    public bool canHaveSocialId;
    public List<LocalizedString> randomNames = new List<LocalizedString>();
    public List<LocalizedString> randomAggressiveGreetings = new List<LocalizedString>();

    /// <summary>
    /// A new unit of spawnTargets[index] at position under parent, not yet on the network; the
    /// caller spawns it. autoAppear tells whether the caller will run the entity's entrance.
    /// </summary>
    public UnitAvatar Spawn(int index, Vector3 position, Transform parent, bool autoAppear = true)
    {
        return Instantiate(spawnTargets[index], position, Quaternion.identity, parent).GetComponent<UnitAvatar>();
    }
}
