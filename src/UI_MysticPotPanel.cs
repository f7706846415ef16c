/*
 * Combines items in a pot. Open(pot) subscribes to the pot's selection changes. Each change
 * rebuilds the slot icons and decides whether mixing is allowed. It then derives a target rarity
 * from the first item and the count, and starts the matching effect, sound, screen tint and
 * preview. The mix button takes one of each selected item, adds a reward picked with a generator
 * seeded from their instance IDs, uses up the pot and locks the slots. Update eases the effects
 * back down each frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using HeathenEngineering.Tools;
using FMODUnity;

public class UI_MysticPotPanel : UIBase, IUIPlayerSettable
{
    /// <summary>
    /// Clones of selectedSlotIconOrign, one per selected item. They are destroyed on every rebuild
    /// and on Close.
    /// </summary>
    private List<UI_ItemIcon> slotIcons = new List<UI_ItemIcon>();
    private UnitAvatar playerAvatar;
    private MysticPot connectedPot;


    public UI_ItemIcon selectedSlotIconOrign;
    public UI_ItemIcon mixedResultIcon;
    public UI_HorayButton mixButton;

    public GameObject previewGroup;
    public Image previewIconImage;
    public List<Sprite> previewIconSprites = new List<Sprite>();
    public UI_CommonTooltipOpener previewIconTooltipOpener;
    public LocalizedString previewIconTooltipString_Common = new LocalizedString("");
    public LocalizedString previewIconTooltipString_Uncommon = new LocalizedString("");
    public LocalizedString previewIconTooltipString_Rare = new LocalizedString("");
    public LocalizedString previewIconTooltipString_Legend = new LocalizedString("");
    public LocalizedString previewIconTooltipString_Eternal = new LocalizedString("");

    public Image rarityScreenEffectImage;
    public CanvasGroup rarityScreenEffectCanvasGroup;

    public RectTransform rarityEffectTransform;
    public CanvasGroup rarityEffectCanvasGroup;
    public List<GameObject> rarityEffects = new List<GameObject>();
    public float screenEffectAlpha = 0.4f;
    public float rarityEffectScaleSpeed = 1f;
    public float rarityEffectScaleMax = 2f;
    public float rarityEffectAlphaSpeed = 0.5f;

    /// <summary>
    /// Written by UpdateSelectedItems and read by HandleClickMixButton, so a mix uses the rarity of
    /// the last valid selection.
    /// </summary>
    public EItemRarity targetRarity;
    private bool isReadyToMix = false;

    [Header("Sound")]
    public StudioEventEmitter rarityEffectSound_SelectOnce;
    public StudioEventEmitter rarityEffectSound;
    public StudioEventEmitter rarityEffectSound_Bonus;
    public StudioEventEmitter mixSuccessSound;

    public void Connect(GameObject playerObject)
    {
        playerAvatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        playerAvatar = null;
    }

    protected override void Awake()
    {
        base.Awake();

        mixButton.onClick.AddListener(HandleClickMixButton);
        // Mixing stays disabled until a selection change makes it valid.
        mixButton.interactable = false;
    }


    public void Open(MysticPot pot)
    {
        Open();

        connectedPot = pot;
        // Close removes this handler, so each Open(pot) should be paired with a Close. The slot
        // display waits for the pot's first change event.
        connectedPot.OnUpdateSelectedItems += UpdateSelectedItems;
        isReadyToMix = false;

        mixedResultIcon.gameObject.SetActive(false);
        previewGroup.SetActive(false);
    }

    public override void Close()
    {
        isReadyToMix = false;

        // Guarded so that Close works even when no pot was opened.
        if (connectedPot)
        {
            connectedPot.OnUpdateSelectedItems -= UpdateSelectedItems;
            connectedPot = null;
        }

        // Effects are hidden at once here rather than through the gradual fade in Update.
        for(int i = 0; i < rarityEffects.Count; ++i)
        {
            rarityEffects[i].SetActive(false);
        }

        rarityEffectCanvasGroup.alpha = 0f;
        rarityEffectTransform.localScale = new Vector3(1f, 1f, 1f);
        rarityScreenEffectCanvasGroup.alpha = 0f;

        mixButton.interactable = false;

        for(int i = 0; i < slotIcons.Count; ++i)
        {
            Destroy(slotIcons[i].gameObject);
        }

        slotIcons.Clear();

        base.Close();
    }

    private void Update()
    {
        if(isReadyToMix)
        {
            // With the defaults, the y scale eases from rarityEffectScaleMax 2 to 1 at 1 per
            // second, and the alpha from 1 to 0.5 at 0.5 per second; both take about a second.
            Vector3 scale = rarityEffectTransform.localScale;
            scale.y = Mathf.MoveTowards(scale.y, 1f, Time.deltaTime * rarityEffectScaleSpeed);
            rarityEffectTransform.localScale = scale;

            rarityEffectCanvasGroup.alpha = Mathf.MoveTowards(rarityEffectCanvasGroup.alpha, 0.5f, Time.deltaTime * rarityEffectAlphaSpeed);
        }
        else
        {
            if(rarityEffectCanvasGroup.alpha > 0.01f)
            {
                // Fades at 2 per second and snaps to 0 below 0.01. The effect objects are only
                // deactivated in the else branch on a later frame.
                rarityEffectCanvasGroup.alpha = Mathf.MoveTowards(rarityEffectCanvasGroup.alpha, 0f, Time.deltaTime * 2f);

                if(rarityEffectCanvasGroup.alpha <= 0.01f)
                {
                    rarityEffectCanvasGroup.alpha = 0f;
                }
            }
            else
            {
                for (int i = 0; i < rarityEffects.Count; ++i)
                {
                    rarityEffects[i].SetActive(false);
                }
            }
        }


        // The screen tint fades from 1 to 0 in about half a second whether or not a mix is ready.
        if (rarityScreenEffectCanvasGroup.alpha > 0.01f)
        {
            rarityScreenEffectCanvasGroup.alpha = Mathf.MoveTowards(rarityScreenEffectCanvasGroup.alpha, 0f, Time.deltaTime * 2f);

            if(rarityScreenEffectCanvasGroup.alpha <= 0.01f)
            {
                rarityScreenEffectCanvasGroup.alpha = 0f;
            }
        }
    }

    private void UpdateSelectedItems()
    {
        // The slot row is rebuilt from scratch on each change rather than updated in place.
        for (int i = 0; i < slotIcons.Count; ++i)
        {
            Destroy(slotIcons[i].gameObject);
        }

        slotIcons.Clear();

        if (connectedPot.SelectedItems.Count > 0)
        {
            for (int i = 0; i < connectedPot.SelectedItems.Count; ++i)
            {
                NewItemOwnInstance ownInstance = connectedPot.SelectedItems[i];
                // Clones go under the template's parent and are activated explicitly, so they show
                // even if the template is inactive.
                var slot = Instantiate(selectedSlotIconOrign, selectedSlotIconOrign.transform.parent);
                slot.gameObject.SetActive(true);

                slotIcons.Add(slot);

                // ownInstance is declared inside the loop, so each slot's click passes its own
                // item to SetSelectedItem.
                slot.SetItem(new ItemMetadata (ownInstance.InstanceID, ownInstance.Entity, ownInstance.Quantity), (button, icon) =>
                {
                    //Click remove
                    if (connectedPot != null)
                        connectedPot.SetSelectedItem(ownInstance);
                });
            }
        }

        if(connectedPot.SelectedItems.Count >= 1)
        {
            // Mixing is allowed with any selection except a single Common item. For example, one
            // Rare item or two Common items are enough.
            if(connectedPot.SelectedItems[0].Entity.rarity == EItemRarity.Common && connectedPot.SelectedItems.Count == 1)
            {
                isReadyToMix = false;
            }
            else
            {
                isReadyToMix = true;
            }
        }
        else
        {
            isReadyToMix = false;
        }

        if (isReadyToMix)
        {
            //Set effect
            int rarityIdx = (int)connectedPot.SelectedItems[0].Entity.rarity;

            if(connectedPot.SelectedItems.Count == 1)
            {
                //Decrease 1
                rarityIdx -= 1;
            }
            else
            {
                if (connectedPot.SelectedItems.Count == 3)
                {
                    //Bonus
                    rarityIdx += 1;
                }
            }

            // The clamp keeps the index on an existing effect. For example, three items of value 4
            // give 5, which five effects cap back to 4.
            rarityIdx = Mathf.Clamp(rarityIdx, 0, rarityEffects.Count - 1);

            // The sound depends on the count alone. Three or more items play the bonus sound.
            if (connectedPot.SelectedItems.Count == 1)
            {
                rarityEffectSound_SelectOnce.Play();
            }
            else if(connectedPot.SelectedItems.Count == 2)
            {
                rarityEffectSound.Play();
            }
            else
            {
                rarityEffectSound_Bonus.Play();
            }

            for (int i = 0; i < rarityEffects.Count; ++i)
            {
                rarityEffects[i].SetActive(i == rarityIdx);
            }

            rarityScreenEffectCanvasGroup.alpha = 1f;

            //Set preview icon 
            switch (rarityIdx)
            {
                case 0:
                    rarityScreenEffectImage.color = ItemDatabase.CommonColor;
                    previewIconImage.sprite = previewIconSprites[0];
                    previewIconTooltipOpener.tooltipContext = previewIconTooltipString_Common;
                    break;
                case 1:
                    rarityScreenEffectImage.color = ItemDatabase.UncommonColor;
                    previewIconTooltipOpener.tooltipContext = previewIconTooltipString_Uncommon;
                    previewIconImage.sprite = previewIconSprites[1];
                    break;
                case 2:
                    rarityScreenEffectImage.color = ItemDatabase.RareColor;
                    previewIconTooltipOpener.tooltipContext = previewIconTooltipString_Rare;
                    previewIconImage.sprite = previewIconSprites[2];
                    break;
                case 3:
                    rarityScreenEffectImage.color = ItemDatabase.LegendColor;
                    previewIconTooltipOpener.tooltipContext = previewIconTooltipString_Legend;
                    previewIconImage.sprite = previewIconSprites[3];
                    break;
                case 4:
                    rarityScreenEffectImage.color = ItemDatabase.EternalColor;
                    previewIconTooltipOpener.tooltipContext = previewIconTooltipString_Eternal;
                    previewIconImage.sprite = previewIconSprites[4];
                    break;
            }

            previewIconTooltipOpener.UpdateTooltipData();

            // The database color's own alpha is replaced, so the tint peaks at screenEffectAlpha
            // times the group alpha: 0.4 with the defaults.
            Color screenEffectColor = rarityScreenEffectImage.color;
            screenEffectColor.a = screenEffectAlpha;
            rarityScreenEffectImage.color = screenEffectColor;

            // Restarts the effect stretched and fully opaque; Update then eases it back toward y
            // scale 1 and alpha 0.5.
            rarityEffectCanvasGroup.alpha = 1f;
            rarityEffectTransform.localScale = new Vector3(1f, rarityEffectScaleMax, 1f);

            targetRarity = (EItemRarity)rarityIdx;
            previewGroup.SetActive(true);

            mixButton.interactable = true;
        }
        else
        {
            previewGroup.SetActive(false);
            mixButton.interactable = false;
        }
    }

    public void HandleClickMixButton()
    {
        // The candidates come from the avatar for the rarity stored when the selection last became
        // valid.
        ItemEntity[] items = playerAvatar.GetMysticPotItems(targetRarity);
        List<NewItemOwnInstance> selectedItems = connectedPot.SelectedItems;


        //Random generate item
        int hash = 0;

        for(int i = 0; i < connectedPot.SelectedItems.Count; ++i)
        {
            hash += selectedItems[i].InstanceID;
        }

        // The seed is the sum of the selected instance IDs, so it does not depend on selection
        // order. For example, IDs 10, 20 and 30 seed 60. The sum can wrap under C#'s default
        // unchecked arithmetic.
        System.Random random = new System.Random(hash);
        ItemEntity rewardItem = items.GetRandom(random);

        //Do flashScreen 
        UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1f, 1f, 1f, 0.4f), 0.4f, EFlashScreenTImeType.UNSCALED);


        //Remove selected items
        foreach(NewItemOwnInstance item in selectedItems)
        {
            // One unit is removed from each selected item's stored inventory cell.
            playerAvatar.Inventory.DecreaseItemQuantity(item.XIdx, item.YIdx, 1);
        }


        //Add item
        ItemMetadata metadata = new ItemMetadata(UnityEngine.Random.Range(int.MinValue, int.MaxValue), rewardItem.id, 1);
        // The reward metadata gets a random instance ID, and the same metadata is shown in the
        // result icon below.
        playerAvatar.Inventory.AddItemsWithGenerateInstanceID(UnityEngine.Random.Range(int.MinValue, int.MaxValue), new ItemMetadata[] { metadata }, true, false);

        //Use disposable item
        connectedPot.Use();

        previewGroup.SetActive(false);
        mixedResultIcon.gameObject.SetActive(true);
        mixedResultIcon.SetItem(metadata, null);

        // Releases the status panel's pot binding and inventory mode once the mix is done.
        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().ClearMysticPotBinding();
        UIManager.Instance.GetElement<UI_CharacterStatusPanel>().SetInventoryMode(UI_CharacterStatusPanel.EInventoryMode.None);

        mixButton.interactable = false;
        // Clearing the flag lets Update fade the rarity effect out.
        isReadyToMix = false;

        // Slots stay visible but ignore clicks, so a finished mix cannot change the pot's
        // selection.
        for (int i = 0; i < slotIcons.Count; ++i)
        {
            slotIcons[i].SetIgnoreOnClick(true);
        }

        mixSuccessSound.Play();
    }
}
