/*
 * Button for one item category at a target rarity. SetInfo stores both values, shows the category
 * name and clears any warning. SetWarning locks the button and shows the warning image. Clicks are
 * forwarded through OnClick with the stored category and rarity.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UI_MysticPotCategoryIcon : MonoBehaviour
{
    public Image icon;
    public Image warningImage;
    public TextMeshProUGUI nameText;
    public UI_HorayButton horayButton;

    private ItemCategoryEntity category;
    private EItemRarity targetRarity;
    public Action<ItemCategoryEntity, EItemRarity> OnClick;

    private void Awake()
    {
        horayButton.onClick.AddListener(OnButtonClick);
    }

    public void SetInfo(ItemCategoryEntity category, EItemRarity targetRarity)
    {
        this.category = category;
        this.targetRarity = targetRarity;

        //Do not use icon

        nameText.text = category.categoryName.ToString();
        // Reset on every SetInfo, so a reused icon is not left locked from an earlier SetWarning.
        horayButton.interactable = true;
        warningImage.gameObject.SetActive(false);
    }

    public void SetWarning()
    {
        horayButton.interactable = false;
        warningImage.gameObject.SetActive(true);
    }

    public void OnButtonClick()
    {
        OnClick?.Invoke(category, targetRarity);
    }
}
