using UnityEngine;

/// <summary>
/// A weapon: its id and the prefab equipped as the main weapon. Loaded by WeaponDatabase.
/// </summary>
public class WeaponEntity : ScriptableObject
{
    public int id;
    public GameObject mainWeaponPrefab;
}
