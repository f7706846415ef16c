using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A passive the player puts points into: the status ids each point adds, the most points it
/// takes, the perk prefabs unlocked at 5, 10 and 20 points and its panel look. Loaded by
/// PassiveDatabase.
/// </summary>
public class PassiveEntity : ScriptableObject
{
    public ulong id;
    public LocalizedString aName = new LocalizedString();
    public bool isDefault;
    public int maxLevel;
    public List<string> addStats = new List<string>();
    public GameObject lv5PerkPrefab;
    public GameObject lv10PerkPrefab;
    public GameObject lv20PerkPrefab;
    public Color mainColor = Color.white;
    public Sprite iconImage;
    public Sprite add1ButtonImage;
    public Sprite add5ButtonImage;
    public Sprite addMinus1ButtonImage;
    public Sprite addMinus5ButtonImage;
}
