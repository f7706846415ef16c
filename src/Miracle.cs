using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A miracle: the component of a miracle prefab, which MiracleDatabase loads by path. It holds the
/// miracle's id, the image its orb shows, the items (charms) it gives, and the item categories
/// whose drop weights decide how likely it is offered.
/// </summary>
public class Miracle : MonoBehaviour
{
    public string id = "";
    public Sprite miracleImage;
    public List<ItemMetadata> Items = new List<ItemMetadata>();
    public string[] categories = new string[0];

    public enum ETier
    {
        Tier1
    }
}
