using UnityEngine;

/// <summary>
/// A lore entry, an asset named after its id in Resources/Data/Lore.xml.
/// </summary>
public class LoreEntity : ScriptableObject
{
}
