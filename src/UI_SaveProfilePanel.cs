/*
 * A title-screen panel that loads each slot's SaveData whenever it opens and fills the matching
 * UI_SaveProfileButton. It tells UI_TitleLobby whether any slot has cleared the prologue. In a
 * sample build it deletes SLOT1 first and forces that flag to false. Selecting a slot saves its
 * name in the options and starts hosting through the lobby. Deleting a slot first asks for
 * confirmation in a yes/no message box.
 */
using UnityEngine;

public class UI_SaveProfilePanel : UIBase
{
    public UI_SaveProfileButton[] buttons = new UI_SaveProfileButton[3];

    public UI_TitleLobby titleLobby;

    public LocalizedString deleteProfileConfirm = new LocalizedString("DeleteProfileConfirm");

    public GameObject sampleBuildGuideText;

    public override void OnOpened()
    {
        base.OnOpened();

        if (ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            // Runs before the slot scan, so the scan sees SLOT1 after its deletion.
            SaveManager.DeleteSavedFile("SLOT1", true);
            if (sampleBuildGuideText)
            {
                sampleBuildGuideText.SetActive(true);
            }
        }

        // Loaded once and shared by every button for the sapphire share calculation.
        var treeShopItemEntities = Resources.LoadAll<TreeShopItemEntity>("TreeShopItem");
        bool hasPrologueClearSave = false;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (SaveData.Exists(buttons[i].slotName))
            {
                var data = new SaveData(true, SaveData.ProfileExtension, 20);
                if (data.Load(buttons[i].slotName))
                {
                    // One loaded slot with a cleared prologue is enough to set the flag.
                    hasPrologueClearSave |= data.GetBool("DestinySwitch_PrologueClear", false);
                    buttons[i].InitializeProfile(data, treeShopItemEntities);
                }
                else
                {
                    buttons[i].PrintLoadError();
                }
            }
            else
            {
                buttons[i].PrintEmpty();
            }
        }

        if (ScreenFader.Instance && ScreenFader.Instance.SampleBuild)
        {
            titleLobby.hasPrologueClearSave = false;
        }
        else
        {
            titleLobby.hasPrologueClearSave = hasPrologueClearSave;
        }
    }

    public void SelectProfile(UI_SaveProfileButton button)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // Clears every highlight; nothing here highlights the chosen button afterwards.
            buttons[i].DoProfileDeselectAction();
        }
        OptionsBinding.Instance.Options.SetString("SelectedProfile", button.slotName);
        // Saved before NetworkHost, so the chosen slot name is stored before hosting starts.
        OptionsBinding.Instance.Save();
        titleLobby.NetworkHost();
    }

    public void DeleteProfile(UI_SaveProfileButton button)
    {
        var messageBox = UIManager.Instance.GetElement<UI_MessageBox_YesNo_Negative>();
        // The first callback deletes the slot file and blanks its button; the second does nothing.
        messageBox.Open(deleteProfileConfirm.ToString(), () =>
        {
            SaveManager.DeleteSavedFile(button.slotName, true);
            button.PrintEmpty();

            return;
        }, () =>
        {
            return;
        });
    }
}
