using UnityEngine;

/// <summary>
/// A weapon skill that a charm grants: its name and icon, its MP cost and cooldown, the weapon
/// kind it belongs to and the sub action (skillPrefab) that plays it.
/// </summary>
public class WeaponSkillEntity : ScriptableObject
{
    public string Name;
    public Sprite icon;
    public int cost;
    public float cooldownTime;
    public EWeaponType weaponType;
    public GameObject skillPrefab;
}
