using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>G55: the title's save-profile panel lists, selects and deletes slots.</summary>
public class TitleTests : EngineTest
{
    UI_SaveProfilePanel panel;

    public TitleTests()
    {
        new GameObject("GameDataLoader").AddComponent<GameDataLoader>();
        new GameObject("Options").AddComponent<OptionsBinding>();
        new GameObject("NetworkManager").AddComponent<NetworkManager>().autoCreatePlayer = false;

        GameObject root = new GameObject("UI");
        root.AddComponent<UIManager>();
        GameObject box = new GameObject("MessageBox");
        box.transform.SetParent(root.transform, false);
        box.AddComponent<UI_MessageBox_YesNo_Negative>().messageText = box.AddComponent<TextMeshProUGUI>();
        box.SetActive(false);

        GameObject panelObject = new GameObject("SaveProfilePanel");
        panelObject.transform.SetParent(root.transform, false);
        panel = panelObject.AddComponent<UI_SaveProfilePanel>();
        panel.titleLobby = new GameObject("TitleLobby").AddComponent<UI_TitleLobby>();
        for (int i = 0; i < 3; i++)
        {
            UI_SaveProfileButton button = new GameObject("Slot" + (i + 1)).AddComponent<UI_SaveProfileButton>();
            button.slotName = "SLOT" + (i + 1);
            button.profileInfoText = button.gameObject.AddComponent<TextMeshProUGUI>();
            button.selectedImage = new GameObject("Selected").AddComponent<Image>();
            button.deleteButton = new GameObject("Delete");
            button.parentPanel = panel;
            panel.buttons[i] = button;
        }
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
        Assert.Contains("<color=green>10%</color>", panel.buttons[1].profileInfoText.text);
        Assert.Contains("<color=green>4</color>", panel.buttons[1].profileInfoText.text);
        Assert.True(panel.buttons[1].deleteButton.activeSelf);
        Assert.True(panel.titleLobby.hasPrologueClearSave);

        panel.buttons[1].SelectProfile();
        Assert.Equal("SLOT2", OptionsBinding.Instance.Options.GetString("SelectedProfile"));
        Assert.True(NetworkServer.active);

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
