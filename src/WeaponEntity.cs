using UnityEngine;

/// <summary>
/// A weapon: its id and the prefab equipped as the main weapon, and how a legacy weapon of it is
/// held (wieldEntity). Loaded by WeaponDatabase.
/// </summary>
public class WeaponEntity : ScriptableObject
{
    public int id;
    public GameObject mainWeaponPrefab;
    public WeaponWieldEntity wieldEntity;
}
