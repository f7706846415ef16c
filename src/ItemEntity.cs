using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item kind: id, type, rarity, the combo categories it counts for, how it behaves when thrown
/// or discarded, and the prefab that carries its effect. Loaded by ItemDatabase.
/// </summary>
public class ItemEntity : ScriptableObject
{
    /// <summary>
    /// StartUp items take effect from the start of a run.
    /// </summary>
    public enum EItemBehaviour
    {
        Normal,
        StartUp
    }

    public int id;
    public EItemType type;
    public EItemRarity rarity;
    public EItemBehaviour itemBehaviour;
    public List<string> categories = new List<string>();
    public bool isDual;
    public bool cannotThrow;
    public bool isDestroyedOnDiscard;
    public bool cannotBeReward;
    public GameObject resourcePrefab;
    public Sprite icon;
    public LocalizedString aName = new LocalizedString();
    public LocalizedString aFlavorText = new LocalizedString();

    public string Name { get; set; } = "";
    public Sprite Icon => icon;
}
