using UnityEngine;

/// <summary>
/// A combo category of items: its name, icon and the prefab of its combo effect. Loaded by
/// ItemDatabase, which also registers it under the resource path ItemCategory/{id}.
/// </summary>
public class ItemCategoryEntity : ScriptableObject
{
    public string id = "";
    public LocalizedString categoryName = new LocalizedString();
    public Sprite categoryIcon;
    public GameObject comboEffectPrefab;
}
