/*
 * Shows a drop area while the local player drags an item or sub-bag from an inventory it owns.
 * Pointer presses or drops on that area become commands that move the item into temporary storage.
 * Before each command, the picker's world position is stored in the parent panel's tempPositions
 * under the item's instance ID. HandleDrop does the reverse, moving the dragged temp-storage item
 * into an inventory cell after occupancy and unique-charm checks. OnPointerDown serves the
 * controller picker and OnDrop the mouse picker, and each clears its picker's selections
 * afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_ItemDropZone : MonoBehaviour, IDropHandler, IPointerDownHandler
{
    public CanvasGroup itemDropZoneGroup;
    public RectTransform itemDropZone;
    public Image itemDropZoneImage;
    public RectTransform draggableItemZone;

    public LocalizedString dropWarningMessage = new LocalizedString("");

    public LocalizedString dropDestroyWarningMessage = new LocalizedString("");

    public LocalizedString dropNumberMessage = new LocalizedString("");

    public LocalizedString dropUniqueItemMessage = new LocalizedString("");
    public LocalizedString dropConnectedUniqueItemMessage = new LocalizedString("");
    private float defaultSize;
    public UI_CharacterStatusPanel parentPanel;

    private void Awake()
    {
        // The width from the layout is remembered so ResetSize can restore it after SetSize.
        defaultSize = itemDropZone.sizeDelta.x;
    }
    private void Update()
    {
        float alpha = itemDropZoneGroup.alpha;

        // The mouse picker is checked first, and the controller picker only when the mouse picker
        // holds nothing, for both the item and the sub-bag.
        var icon = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentPickedUp;
        if (icon == null)
        {
            icon = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentPickedUp;
        }

        var subBag = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentSubBag;
        if (subBag == null)
        {
            subBag = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().CurrentSubBag;
        }

        bool isItemDraggingActive = (icon && icon.Inventory && icon.Inventory.isOwned)
            || (subBag && subBag.Inventory && subBag.Inventory.isOwned);

        // && binds tighter than ||, so the area is disabled either when a non keyboard-and-mouse
        // scheme is current or whenever the game-over label is open.
        if (ControlsChangeHandler.Current && !ControlsChangeHandler.Current.IsUsingKeyboardAndMouse
            || UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
        {
            isItemDraggingActive = false;
        }


        if (!isItemDraggingActive)
        {
            // The group fades at 5 alpha per second, so a full fade takes 0.2 seconds, about 12
            // frames at 60 fps. Raycasts are blocked only while dragging, so the faded-out area
            // does not receive clicks.
            alpha -= Time.deltaTime * 5f;
            if (alpha < 0f)
            {
                alpha = 0f;
            }
            if (itemDropZoneGroup.blocksRaycasts)
            {
                itemDropZoneGroup.blocksRaycasts = false;
            }
        }
        else
        {
            alpha += Time.deltaTime * 5f;
            if (alpha > 1f)
            {
                alpha = 1f;

            }
            if (!itemDropZoneGroup.blocksRaycasts)
            {
                itemDropZoneGroup.blocksRaycasts = true;
            }
        }

        itemDropZoneGroup.alpha = alpha;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
        {
            return;
        }

        var picker = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        var pickup = picker.CurrentPickedUp;
        if (pickup && pickup.Inventory && pickup.Inventory.isOwned && pickup.Item != null)
        {
            sbyte q = pickup.Item.Quantity;
            // A single item is dropped at once with quantity 0 passed. A stack instead opens the
            // number message box, given q, 1 and q as its numeric values, and drops the chosen
            // amount once confirmed.
            if (q == 1)
            {
                DropItem(picker.transform.position, pickup.Inventory, pickup.Item, pickup.X, pickup.Y, 0);
            }
            else
            {
                UIManager.Instance.GetElement<UI_MessageBox_Number>().Open(dropNumberMessage.ToString(), quantity =>
                {
                    DropItem(picker.transform.position, pickup.Inventory, pickup.Item, pickup.X, pickup.Y, (sbyte)quantity);
                }, null, q, 1, q);
            }
        }

        // A sub-bag is dropped only if its slot still has an entry in subBagMatrix; its instance
        // ID keys the stored position.
        var subBag = picker.CurrentSubBag;
        if (subBag && subBag.Inventory && subBag.Inventory.isOwned && subBag.Inventory.subBagMatrix.TryGetValue(subBag.X, out var metadata))
        {
            DropSubBagItem(picker.transform.position, subBag.Inventory, metadata.instanceID, subBag.X);
        }

        // Both picks are cleared whether or not anything was dropped, so a press on the area ends
        // the current pick whenever the game-over label is closed.
        UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickItemIcon(null, true);
        UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickSubBagIcon(null, true);
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (UIManager.Instance.GetElement<UI_GameOverLabel>().IsOpened)
        {
            return;
        }

        // This follows the same flow as OnPointerDown, but reads and clears the mouse picker used
        // for drag and drop.
        var picker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        var pickedUp = picker.CurrentPickedUp;
        if (pickedUp != null && pickedUp.Inventory && pickedUp.Inventory.isOwned)
        {
            sbyte q = pickedUp.Item.Quantity;
            if (q == 1)
            {
                DropItem(picker.transform.position, pickedUp.Inventory, pickedUp.Item, pickedUp.X, pickedUp.Y, 0);
            }
            else
            {
                UIManager.Instance.GetElement<UI_MessageBox_Number>().Open(dropNumberMessage.ToString(), quantity =>
                {
                    DropItem(picker.transform.position, pickedUp.Inventory, pickedUp.Item, pickedUp.X, pickedUp.Y, (sbyte)quantity);
                }, null, q, 1, q);
            }
        }

        var subBag = picker.CurrentSubBag;
        if (subBag != null && subBag.Inventory && subBag.Inventory.isOwned && subBag.Inventory.subBagMatrix.TryGetValue(subBag.X, out var metadata))
        {
            DropSubBagItem(picker.transform.position, subBag.Inventory, metadata.instanceID, subBag.X);
        }

        UIManager.Instance.GetElement<UI_NewItemPicker>().PickItemIcon(null, true);
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickSubBagIcon(null, true);
    }

    public void DropSubBagItem(Vector3 position, GridInventory inventory, int instanceID, sbyte x)
    {
        // The position is stored before the command, so the parent panel already holds it under
        // this instance ID.
        parentPanel.tempPositions[instanceID] = position;
        inventory.CmdSubBagToTempStorage(x);
    }

    public void DropItem(Vector3 position, GridInventory inventory, NewItemOwnInstance item, sbyte x, sbyte y, sbyte quantity)
    {

        // A null item returns before any position is stored or command sent.
        if (item == null)
        {
            return;
        }

        parentPanel.tempPositions[item.InstanceID] = position;
        inventory.CmdMoveToTempStorage(x, y, quantity);
    }

    public void HandleDrop(UI_NewInventoryIcon icon, PointerEventData data)
    {
        // Only a draggable held by the mouse picker is placed, and the target is the cell of the
        // icon it was dropped on.
        var draggable = UIManager.Instance.GetElement<UI_NewItemPicker>().CurrentDraggable;
        if (draggable)
        {
            // An occupied target cell cancels the drag without sending a command.
            if (draggable.Inventory.FindItem(new ItemPosition(icon.X, icon.Y)) != null)
            {
                UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(null, true);
                return;
            }

            var entity = ItemDatabase.FindItemById(draggable.EntityID);
            if (entity.type == EItemType.Charm && entity.resourcePrefab && entity.resourcePrefab.TryGetComponent<Charm_Basic>(out var charm) && charm.isUniqueEffect)
            {

                // For charms with a unique effect, the drop is refused with a message naming the
                // item when no unique pair slots remain and the inventory already holds the same
                // item. Otherwise, if any connected unique item is held, the first one found is
                // named and the drop is refused.
                if (draggable.Inventory.uniquePairCount <= 0 && draggable.Inventory.HasItem(entity, out var x, out var y, out var bagIndex))
                {
                    UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(dropUniqueItemMessage.ToString(), "ITEMNAME", entity.Name, true), 2f);
                    UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(null, true);
                    return;
                }
                else if(charm.connectedUniqueItems.Count > 0)
                {
                    bool hasConnected = false;
                    foreach (ItemEntity connectedEntity in charm.connectedUniqueItems)
                    {
                        if (draggable.Inventory.HasItem(connectedEntity, out var cx, out var cy, out var cBagIndex))
                        {
                            hasConnected = true;
                            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(dropConnectedUniqueItemMessage.ToString(), "ITEMNAME", connectedEntity.Name, true), 2f);
                            break;
                        }
                    }

                    if (hasConnected)
                    {
                        UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(null, true);
                        return;
                    }
                }
            }
            // Once all checks pass, this sends the item's instance ID, the target cell and the
            // draggable's current rotation.
            draggable.Inventory.CmdTempStorageToInventory(draggable.InstanceID, icon.X, icon.Y, draggable.Rotation);
        }
    }

    public void ResetSize()
    {
        itemDropZone.sizeDelta = new Vector2(defaultSize, itemDropZone.sizeDelta.y);
    }

    /// <summary>
    /// Changes only the width; the height is kept.
    /// </summary>
    public void SetSize(float size)
    {
        itemDropZone.sizeDelta = new Vector2(size, itemDropZone.sizeDelta.y);
    }
}
