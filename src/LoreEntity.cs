using UnityEngine;

/// <summary>
/// A lore entry of the game's book: how its prop tells it (type), where it shows (displayType: a
/// speech bubble with its description, or imagePrefab in the lore panel), and the group of dialog
/// props it belongs to. It can be viewed once a player has activated it (save key
/// Lore_{id}_Activated).
/// </summary>
public class LoreEntity : ScriptableObject
{
    public string id;
    public ELoreType type;
    public ELoreDisplayType displayType;
    public string dialogPropGroupName = "";
    public LocalizedString description = new LocalizedString();
    public GameObject imagePrefab;

    public bool CanBeViewed()
    {
        return SaveManager.Current.GetBool("Lore_" + id + "_Activated");
    }

    public string GetDialogPropDescription()
    {
        return description.ToString();
    }
}
