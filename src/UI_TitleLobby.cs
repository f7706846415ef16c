using Mirror;
using UnityEngine;

/// <summary>
/// The title screen's lobby. NetworkHost loads the profile selected in the options and starts
/// the game as host, which leaves the title (its profile panel closes). hasPrologueClearSave tells whether a listed profile has cleared the prologue.
/// </summary>
public class UI_TitleLobby : MonoBehaviour
{
    [System.NonSerialized]
    public bool hasPrologueClearSave;

    public void NetworkHost()
    {
        string slotName = OptionsBinding.Instance.Options.GetString("SelectedProfile", SaveManager.defaultSlotName);
        if (SaveManager.Load(slotName))
        {
            NetworkManager.singleton.StartHost();
            UIManager.Instance.GetElement<UI_SaveProfilePanel>().Close();
        }
    }
}
