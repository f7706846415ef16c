/*
 * Drives the cursor icon that shows whatever is being moved in the inventory UI. Each Pick method
 * stores one source (inventory icon, temporary draggable, Sephirite reward, replenishment or
 * sub-bag) and clears the other four. It then fills iconImage's sprite, size, rotation and
 * material from that source's item. Every frame, Update reapplies the held source's rotation and
 * moves the cursor to the mouse or, with a gamepad, just above the selected control. Passing null
 * to any Pick method empties the cursor by zeroing its sprite, size and rotation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using FMODUnity;
using UnityEngine.EventSystems;
using Mirror;

public class UI_NewItemPicker_Controller : UIBase
{
    /// <summary>
    /// Cursor image; every Pick method rewrites its sprite, size, rotation and material.
    /// </summary>
    public Image iconImage;
    /// <summary>
    /// Canvas whose rect and camera turn the mouse position into the cursor's placement.
    /// </summary>
    public Canvas parentCanvas;
    /// <summary>
    /// Fallback sprite shown when a found item has no icon.
    /// </summary>
    public Sprite defaultItemSprite;
    /// <summary>
    /// Optional; when no emitter is assigned, the sound is simply skipped.
    /// </summary>
    public StudioEventEmitter pickSound;
    /// <summary>
    /// Tablet items use tabletMaterial when the ColorblindMode option is 0, and
    /// tabletMaterial_Colorblind for any other value.
    /// </summary>
    [Header("Colorblind mode for tablet")]
    public Material tabletMaterial;
    public Material tabletMaterial_Colorblind;

    /// <summary>
    /// The five held slots; the Pick methods are the only setters and keep at most one of them
    /// non-null.
    /// </summary>
    public UI_NewInventoryIcon CurrentPickedUp { get; private set; }
    public UI_DraggableTempItemIcon CurrentDraggable { get; private set; }
    public UI_SephiriteRewardElement CurrentSephiriteReward { get; private set; }
    public UI_ReplenishmentIcon CurrentReplenishment { get; private set; }
    public UI_SubBagIcon CurrentSubBag { get; private set; }

    /// <summary>
    /// True while a picked item, draggable, reward or replenishment slot is set.
    /// </summary>
    public bool CurrentAny
    {
        get
        {
            return CurrentPickedUp != null || CurrentDraggable != null || CurrentSephiriteReward != null || CurrentReplenishment != null;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Because the Pick methods keep at most one slot set, at most one branch matches. That
        // branch re-reads the source's rotation every frame, so a rotation changed while the item
        // is held shows on the next frame.
        bool changed = false;
        if (CurrentPickedUp != null)
        {
            changed = true;
            // Non-tablet items keep the rotation they were given when picked.
            if(CurrentPickedUp.Item != null && CurrentPickedUp.Item.StoneTablet)
            {
                UpdateStoneTabletRotation(CurrentPickedUp.Item.StoneTablet.rotation);
            }
        }
        else if (CurrentSephiriteReward != null)
        {
            changed = true;
            UpdateStoneTabletRotation(CurrentSephiriteReward.rotation);
        }
        else if(CurrentDraggable != null)
        {
            changed = true;
            UpdateStoneTabletRotation(CurrentDraggable.Rotation);
        }
        else if(CurrentSubBag != null)
        {
            changed = true;
            // Sub-bags are always drawn unrotated.
            UpdateStoneTabletRotation(0);
        }
        else if(CurrentReplenishment != null)
        {
            changed = true;
            UpdateStoneTabletRotation(CurrentReplenishment.rotation);
        }
        // The cursor is repositioned only while something is held; otherwise it stays where it
        // was.
        if (changed)
        {
            if (ControlsChangeHandler.Current.IsUsingKeyboardAndMouse)
            {
                // Converts the mouse's screen point to a point local to the canvas rect using the
                // canvas camera, then back to world space, so the cursor lands under the mouse.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out Vector2 localPos);
                transform.position = parentCanvas.transform.TransformPoint(localPos);
            }
            else if (EventSystem.current.currentSelectedGameObject)
            {
                // Without a mouse, the cursor follows the selected control. The world position is
                // set first so that the anchored position read next reflects it, and the icon is
                // then lifted 20 units.
                transform.position = EventSystem.current.currentSelectedGameObject.transform.position;
                Vector2 pos = rectTransform.anchoredPosition;
                pos.y += 20;
                rectTransform.anchoredPosition = pos;
            }
        }
    }

    /// <summary>
    /// Holds a temporary draggable whose item is looked up by EntityID in ItemDatabase. The sound
    /// plays only when it is requested and an emitter is assigned.
    /// </summary>
    public void PickDraggable(UI_DraggableTempItemIcon instance, bool playSound)
    {
        if(playSound && pickSound)
        {
            pickSound.Play();
        }
        CurrentDraggable = instance;
        CurrentPickedUp = null;
        CurrentSephiriteReward = null;
        CurrentReplenishment = null;
        CurrentSubBag = null;

        // Null clears the cursor: with no sprite and a zero size, the image shows nothing.
        if (CurrentDraggable == null)
        {
            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
            iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            // An unknown ID leaves a blank sprite, but the image is still sized and given a
            // material below.
            ItemEntity itemEntity = ItemDatabase.FindItemById(CurrentDraggable.EntityID);
            if (itemEntity)
            {
                iconImage.sprite = itemEntity.Icon;
                if (iconImage.sprite == null)
                {
                    iconImage.sprite = defaultItemSprite;
                }
                // Rotation starts at zero here; Update applies the draggable's Rotation on the
                // next frame.
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0);
            }
            else
            {
                iconImage.sprite = null;
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0);
            }
            // This must follow the sprite assignment, because preferredWidth and preferredHeight
            // come from the current sprite. The cursor therefore takes the sprite's native size,
            // or zero when there is no sprite.
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
            if (itemEntity && itemEntity.type == EItemType.StoneTablet)
            {
                if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                {
                    iconImage.material = tabletMaterial;
                }
                else
                {
                    iconImage.material = tabletMaterial_Colorblind;
                }
            }
            else
            {
                // Resetting to the default material stops a previously held tablet's material from
                // carrying over to the next item.
                iconImage.material = iconImage.defaultMaterial;
            }
        }
    }

    /// <summary>
    /// Holds a sub-bag whose item comes from the inventory's subBagMatrix entry at the icon's X.
    /// </summary>
    public void PickSubBagIcon(UI_SubBagIcon instance, bool playSound)
    {
        if (playSound && pickSound)
        {
            pickSound.Play();
        }
        CurrentSubBag = instance;
        CurrentPickedUp = null;
        CurrentDraggable = null;
        CurrentSephiriteReward = null;
        CurrentReplenishment = null;

        if (CurrentSubBag == null)
        {
            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
            iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            // If X has no entry, the slots are already switched to this sub-bag, but the image is
            // left untouched and only an error is logged.
            if(CurrentSubBag.Inventory.subBagMatrix.TryGetValue(CurrentSubBag.X, out ItemMetadata itemMetadata))
            {
                ItemEntity itemEntity = ItemDatabase.FindItemById(itemMetadata.entityID);
                if (itemEntity)
                {
                    iconImage.sprite = itemEntity.Icon;
                    int eulerZ = 0;
                    iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, eulerZ * 90);
                    if (iconImage.sprite == null)
                    {
                        iconImage.sprite = defaultItemSprite;
                    }
                }
                else
                {
                    iconImage.sprite = null;
                    iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
                }
                iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
                if (itemEntity && itemEntity.type == EItemType.StoneTablet)
                {
                    if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                    {
                        iconImage.material = tabletMaterial;
                    }
                    else
                    {
                        iconImage.material = tabletMaterial_Colorblind;
                    }
                }
                else
                {
                    iconImage.material = iconImage.defaultMaterial;
                }
            }
            else
            {
                Debug.LogError("UI_NewItemPicker_Controller PickSubBagIcon : metadata not found");
            }
        }
    }

    /// <summary>
    /// Holds an inventory icon; the item comes from the icon's Item, not from ItemDatabase.
    /// </summary>
    public void PickItemIcon(UI_NewInventoryIcon instance, bool playSound)
    {
        if (playSound && pickSound)
        {
            pickSound.Play();
        }
        // A non-pickable inventory rejects the pick and returns with all slots unchanged. A null
        // instance passes this check and clears the cursor.
        if (instance && !instance.Inventory.IsPickable)
        {
            return;
        }
        CurrentPickedUp = instance;
        CurrentDraggable = null;
        CurrentSephiriteReward = null;
        CurrentReplenishment = null;
        CurrentSubBag = null;

        if (CurrentPickedUp == null)
        {
            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
            iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            if (CurrentPickedUp.Item != null)
            {
                ItemEntity itemEntity = CurrentPickedUp.Item.Entity;
                iconImage.sprite = itemEntity.Icon;
                if (itemEntity && itemEntity.type == EItemType.StoneTablet)
                {
                    if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                    {
                        iconImage.material = tabletMaterial;
                    }
                    else
                    {
                        iconImage.material = tabletMaterial_Colorblind;
                    }
                }
                else
                {
                    iconImage.material = iconImage.defaultMaterial;
                }
                if (CurrentPickedUp.Item.StoneTablet)
                {
                    // Tablet rotation is stored in quarter turns: 1 gives 90 degrees and 3 gives
                    // 270 degrees.
                    iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, CurrentPickedUp.Item.StoneTablet.rotation * 90);
                }
                else
                {
                    iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
                }
                if (iconImage.sprite == null)
                {
                    iconImage.sprite = defaultItemSprite;
                }
            }
            else
            {
                iconImage.sprite = null;
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
                iconImage.material = iconImage.defaultMaterial;
            }
            // Sizing runs for both branches, so an item without data ends with a zero-size cursor.
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
        }
    }

    /// <summary>
    /// Holds a Sephirite reward looked up by the reward's entityID; this is the only Pick method
    /// without a sound.
    /// </summary>
    public void PickSephiriteReward(UI_SephiriteRewardElement instance)
    {
        CurrentSephiriteReward = instance;
        CurrentPickedUp = null;
        CurrentDraggable = null;
        CurrentReplenishment = null;
        CurrentSubBag = null;

        if (CurrentSephiriteReward == null)
        {
            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
            iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            ItemEntity itemEntity = ItemDatabase.FindItemById(CurrentSephiriteReward.reward.entityID);
            if (itemEntity)
            {
                iconImage.sprite = itemEntity.Icon;
                int eulerZ = 0;
                // The initial rotation comes from the instance only when the tablet prefab's
                // StoneTablet is rotatable; otherwise it starts at 0.
                if (itemEntity.type == EItemType.StoneTablet && itemEntity.resourcePrefab.GetComponent<StoneTablet>().isRotatable)
                {
                    eulerZ = instance.rotation;
                }
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, eulerZ * 90);
                if (iconImage.sprite == null)
                {
                    iconImage.sprite = defaultItemSprite;
                }
            }
            else
            {
                iconImage.sprite = null;
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
            if (itemEntity && itemEntity.type == EItemType.StoneTablet)
            {
                if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                {
                    iconImage.material = tabletMaterial;
                }
                else
                {
                    iconImage.material = tabletMaterial_Colorblind;
                }
            }
            else
            {
                iconImage.material = iconImage.defaultMaterial;
            }
        }
    }

    /// <summary>
    /// Holds a replenishment entry. The sound plays whenever an emitter is assigned, including when
    /// clearing with null.
    /// </summary>
    public void PickReplenishment(UI_ReplenishmentIcon instance)
    {
        if (pickSound)
        {
            pickSound.Play();
        }
        CurrentReplenishment = instance;
        CurrentPickedUp = null;
        CurrentDraggable = null;
        CurrentSephiriteReward = null;
        CurrentSubBag = null;

        if (CurrentReplenishment == null)
        {
            iconImage.sprite = null;
            iconImage.rectTransform.sizeDelta = new Vector2(0f, 0f);
            iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            // The item comes straight from the icon's Entity rather than from a database lookup.
            ItemEntity itemEntity = CurrentReplenishment.Entity;
            if (itemEntity)
            {
                iconImage.sprite = itemEntity.Icon;
                int eulerZ = 0;
                if (itemEntity.type == EItemType.StoneTablet && itemEntity.resourcePrefab.GetComponent<StoneTablet>().isRotatable)
                {
                    eulerZ = instance.rotation;
                }
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, eulerZ * 90);
                if (iconImage.sprite == null)
                {
                    iconImage.sprite = defaultItemSprite;
                }
            }
            else
            {
                iconImage.sprite = null;
                iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            iconImage.rectTransform.sizeDelta = new Vector2(iconImage.preferredWidth, iconImage.preferredHeight);
            if (itemEntity && itemEntity.type == EItemType.StoneTablet)
            {
                if (OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
                {
                    iconImage.material = tabletMaterial;
                }
                else
                {
                    iconImage.material = tabletMaterial_Colorblind;
                }
            }
            else
            {
                iconImage.material = iconImage.defaultMaterial;
            }
        }
    }

    /// <summary>
    /// Converts quarter turns to a world-space Z angle; for example, 2 becomes 180 degrees.
    /// </summary>
    private void UpdateStoneTabletRotation(int rotation)
    {
        iconImage.rectTransform.eulerAngles = new Vector3(0f, 0f, rotation * 90);
    }
}
