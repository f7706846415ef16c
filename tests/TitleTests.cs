/*
 * Writes slot 2 with a cleared prologue, four deaths and one bought potion slot, then opens the
 * profile panel and checks that it shows that slot next to an empty first slot. It then checks
 * that selecting the slot stores it as the chosen profile and starts a server. Deleting the slot
 * only happens after the yes/no box is confirmed.
 */
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The title's save-profile panel lists, selects and deletes slots.</summary>
public class TitleTests : EngineTest
{
    UI_SaveProfilePanel panel;

    public TitleTests()
    {
        Program.Boot();
        // xUnit builds a new instance for every test, so each test boots again and takes the panel
        // from the newly built UI root.
        panel = UIManager.Instance.GetElement<UI_SaveProfilePanel>();
    }

    [Fact]
    public void PanelListsSlotsSelectingHostsAndDeletingAsksFirst()
    {
        Assert.True(SaveManager.Load("SLOT2"));
        SaveManager.Current.SetBool("DestinySwitch_PrologueClear", true);
        SaveManager.Current.SetInt("DeathCount", 4);
        SaveManager.Current.SetInt("TreeShopItem_ExtraPotionSlot_PurchasedCount", 1);
        SaveManager.Save();

        panel.Open();
        Assert.Equal("", panel.buttons[0].profileInfoText.text);
        Assert.False(panel.buttons[0].deleteButton.activeSelf);
        // The completion percent and the death count are shown inside green rich-text tags, and 4
        // is the DeathCount written above.
        Assert.Contains("<color=green>10%</color>", panel.buttons[1].profileInfoText.text);
        Assert.Contains("<color=green>4</color>", panel.buttons[1].profileInfoText.text);
        Assert.True(panel.buttons[1].deleteButton.activeSelf);
        Assert.True(panel.titleLobby.hasPrologueClearSave);

        panel.buttons[1].SelectProfile();
        Assert.Equal("SLOT2", OptionsBinding.Instance.Options.GetString("SelectedProfile"));
        Assert.True(NetworkServer.active);

        // The first delete is refused with No and the file stays; only the second delete,
        // confirmed with Yes, removes it and clears the slot's text.
        panel.buttons[1].DeleteProfile();
        UI_MessageBox_YesNo_Negative box = UIManager.Instance.GetElement<UI_MessageBox_YesNo_Negative>();
        Assert.True(box.IsOpened);
        box.No();
        Assert.True(SaveData.Exists("SLOT2"));
        panel.buttons[1].DeleteProfile();
        box.Yes();
        Assert.False(SaveData.Exists("SLOT2"));
        Assert.Equal("", panel.buttons[1].profileInfoText.text);
    }
}
