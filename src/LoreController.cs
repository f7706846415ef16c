using UnityEngine;

/// <summary>
/// The lore a player has found, on the player's object: ActivateLore marks an entry found in the
/// profile (Lore_{id}_Activated), so the book can show it, and tells the player the first time.
/// </summary>
public class LoreController : MonoBehaviour
{
    public LocalizedString loreActivatedString = new LocalizedString("SystemMessage_LoreActivated");

    public void ActivateLore(LoreEntity lore)
    {
        if (lore == null || lore.CanBeViewed())
        {
            return;
        }
        SaveManager.Current.SetBool("Lore_" + lore.id + "_Activated", true);
        UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(loreActivatedString.ToString(), new Loc.KeywordValue("NAME", lore.name)));
    }
}
