using UnityEngine;

/// <summary>
/// The lore a player has found, one of the player prefab's parts. ActivateLore records an entry in
/// the save (Lore_ and its name) the first time and tells it in the game log.
/// </summary>
public class LoreController : MonoBehaviour
{
    public void ActivateLore(LoreEntity lore)
    {
        string key = "Lore_" + lore.name;
        if (SaveManager.Current.GetBool(key))
        {
            return;
        }
        SaveManager.Current.SetBool(key, true);
        GameLogWriter.Instance.WriteLog("Lore: " + lore.name, Color.cyan);
    }
}
