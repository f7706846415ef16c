/*
 * Fills one save slot's button with a rich-text summary of its SaveData and forwards clicks to the
 * owning UI_SaveProfilePanel. The panel calls PrintEmpty, PrintLoadError or InitializeProfile
 * depending on whether the slot file exists and loads, and these decide whether the delete button
 * shows. A profile without a prologue clear shows only its name and a prologue notice. Other
 * profiles show the name, the share of shop items bought, the retry count and the save date. The
 * select and deselect actions only toggle selectedImage.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TreeShopItemEntity;

public class UI_SaveProfileButton : MonoBehaviour
{
    /// <summary>
    /// The panel passes this key to SaveData.Exists, SaveData.Load and SaveManager.DeleteSavedFile,
    /// and stores it as the selected profile.
    /// </summary>
    public string slotName = "SLOT1";

    public TextMeshProUGUI profileInfoText;

    public LocalizedString saveLocationHeader = new LocalizedString("SaveProfile_Location");
    public LocalizedString usedSapphireHeader = new LocalizedString("SaveProfile_UsedSapphire");
    public LocalizedString retryCountHeader = new LocalizedString("SaveProfile_RetryCount");
    public LocalizedString lastSavedHeader = new LocalizedString("SaveProfile_LastSaved");
    public LocalizedString doingPrologueHeader = new LocalizedString("SaveProfile_DoingPrologue");
    public LocalizedString nameHeader = new LocalizedString("SaveProfile_Name");

    public Image selectedImage;
    public UI_SaveProfilePanel parentPanel;

    public GameObject deleteButton;

    public void PrintEmpty()
    {
        profileInfoText.text = "";
        deleteButton.SetActive(false);
    }

    public void PrintLoadError()
    {
        profileInfoText.text = "<color=red>LOAD ERROR</color>";
        deleteButton.SetActive(true);
    }

    public void InitializeProfile(SaveData data, TreeShopItemEntity[] treeShopItemEntities)
    {
        // The early return skips the final SetActive, so a null save leaves the delete button in
        // its previous state.
        if (data == null)
        {
            profileInfoText.text = "";
            return;
        }

        // Presence of the key alone picks the branch, whatever its stored value.
        if (!data.HasKey("DestinySwitch_PrologueClear"))
        {
            var prologueInfoTextBuilder = new StringBuilder();
            prologueInfoTextBuilder.AppendLine("<" + nameHeader + ">");
            prologueInfoTextBuilder.AppendLine("<color=green>" + data.GetString("PlayerName", "-") + "</color>");
            prologueInfoTextBuilder.AppendLine("");

            prologueInfoTextBuilder.AppendLine(string.Format("<color=green>{0}</color>", doingPrologueHeader));

            // Trim drops the trailing newline left by the last AppendLine.
            profileInfoText.text = prologueInfoTextBuilder.ToString().Trim();
        }
        else
        {
            int totalPurchasedCount = 0, totalMaxCount = 0;
            foreach (var item in treeShopItemEntities)
            {
                // Disabled items and the Boss and Auto groups are left out of both totals.
                if (item.isEnabled && item.group != EGroup.Boss && item.group != EGroup.Auto)
                {
                    totalMaxCount += item.maxQuantity;
                    // Purchase count is read per item id, and a missing key counts as zero.
                    var purchasedCount = data.GetInt(string.Format("TreeShopItem_{0}_PurchasedCount", item.id), 0);
                    totalPurchasedCount += purchasedCount;
                }
            }


            var infoTextBuilder = new StringBuilder();
            infoTextBuilder.AppendLine("<" + nameHeader + ">");
            infoTextBuilder.AppendLine("<color=green>" + data.GetString("PlayerName", "-") + "</color>");
            infoTextBuilder.AppendLine("");

            infoTextBuilder.AppendLine("<" + usedSapphireHeader + ">");
            // Share of counted capacity bought: 15 of 60 gives 0.25 and prints 25%.
            infoTextBuilder.AppendLine(string.Format("<color=green>{0}</color>", ((float)totalPurchasedCount / totalMaxCount).ToString("0%")));
            infoTextBuilder.AppendLine("");

            infoTextBuilder.AppendLine(string.Format("<{0}>", retryCountHeader));
            infoTextBuilder.AppendLine(string.Format("<color=green>{0}</color>", data.GetInt("DeathCount", 0)));
            infoTextBuilder.AppendLine("");

            infoTextBuilder.AppendLine(string.Format("<{0}>", lastSavedHeader));
            infoTextBuilder.AppendLine("<color=green>" + data.GetString("SaveDate", "???") + "</color>");

            profileInfoText.text = infoTextBuilder.ToString().Trim();
        }
        // Both the prologue summary and the full summary leave the delete button visible.
        deleteButton.SetActive(true);
    }

    public void SelectProfile()
    {
        parentPanel.SelectProfile(this);
    }

    public void DeleteProfile()
    {
        parentPanel.DeleteProfile(this);
    }

    public void DoProfileSelectAction()
    {
        selectedImage.gameObject.SetActive(true);
    }

    public void DoProfileDeselectAction()
    {
        selectedImage.gameObject.SetActive(false);
    }
}
