using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The character status panel: the observed player's inventory, one icon per item (a copy of
/// itemIconPrefab under content, named after the item). ControlCombine links a panel that closes
/// with this one. In MysticPot mode a click on an icon offers its item to the bound pot
/// (MysticPotBinding.SetSelectedItem), which answers with ActivateSelectedItem: the chosen items
/// are kept in ActivatedItems. ClearMysticPotBinding unbinds the pot and forgets the choice.
/// </summary>
public class UI_CharacterStatusPanel : UIBase
{
    public enum EInventoryMode
    {
        None,
        MysticPot
    }

    public UI_ItemIcon itemIconPrefab;
    public Transform content;
    public UI_NewInventoryIcon cellPrefab;
    public Transform grid;
    public UI_DraggableTempItemIcon draggablePrefab;
    public UI_ItemDropZone dropZone;
    public Color highlightColor = Color.yellow;

    public readonly Dictionary<int, Vector3> tempPositions = new Dictionary<int, Vector3>();
    private readonly List<UI_NewInventoryIcon> cells = new List<UI_NewInventoryIcon>();
    private readonly List<UI_DraggableTempItemIcon> draggables = new List<UI_DraggableTempItemIcon>();
    private GridInventory shownInventory;

    public MysticPot MysticPotBinding { get; set; }
    public EInventoryMode InventoryMode { get; private set; }
    public readonly List<NewItemOwnInstance> ActivatedItems = new List<NewItemOwnInstance>();

    private UIBase combined;

    public void ControlCombine(UIBase panel)
    {
        combined = panel;
    }

    public override void OnOpened()
    {
        RefreshItems();
        CreateCells();
    }

    public override void OnClosed()
    {
        UIManager.Instance.GetElement<UI_NewItemPicker_Controller>().PickItemIcon(null, false);
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(null, false);
        if (shownInventory)
        {
            shownInventory.OnItemUpdatedForClient -= OnCellUpdated;
            shownInventory.temporaryInventory.Callback -= OnTemporaryInventoryChanged;
            if (shownInventory.temporaryInventory.Count > 0)
            {
                shownInventory.CmdThrowAllTempStorage(shownInventory.transform.position);
            }
            shownInventory = null;
        }
        tempPositions.Clear();
        ClearMysticPotBinding();
        InventoryMode = EInventoryMode.None;
        if (combined)
        {
            combined.Close();
            combined = null;
        }
    }

    public void SetInventoryMode(EInventoryMode mode)
    {
        InventoryMode = mode;
        RefreshItems();
    }

    public void ActivateSelectedItem(NewItemOwnInstance item, bool activated)
    {
        ActivatedItems.Remove(item);
        if (activated)
        {
            ActivatedItems.Add(item);
        }
    }

    public void ClearMysticPotBinding()
    {
        MysticPotBinding = null;
        ActivatedItems.Clear();
    }

    private void RefreshItems()
    {
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        if (!GameCamera.Instance.Observer)
        {
            return;
        }
        foreach (NewItemOwnInstance item in GameCamera.Instance.Observer.Inventory.inventoryMatrix.Values)
        {
            UI_ItemIcon icon = Instantiate(itemIconPrefab, content);
            icon.name = item.Entity.Name;
            icon.SetItem(new ItemMetadata(item.InstanceID, item.EntityID, item.Quantity), (button, clicked) => OnItemClick(item));
        }
    }

    private void OnItemClick(NewItemOwnInstance item)
    {
        if (InventoryMode == EInventoryMode.MysticPot && MysticPotBinding)
        {
            MysticPotBinding.SetSelectedItem(item);
        }
    }

    private void CreateCells()
    {
        foreach (UI_NewInventoryIcon cell in cells)
        {
            Destroy(cell.gameObject);
        }
        cells.Clear();
        if (!GameCamera.Instance.Observer)
        {
            return;
        }
        shownInventory = GameCamera.Instance.Observer.Inventory;
        shownInventory.OnItemUpdatedForClient += OnCellUpdated;
        shownInventory.temporaryInventory.Callback += OnTemporaryInventoryChanged;
        for (sbyte y = 0; y < shownInventory.Height; y++)
        {
            for (sbyte x = 0; x < shownInventory.Width; x++)
            {
                UI_NewInventoryIcon cell = Instantiate(cellPrefab, grid);
                cell.name = $"Cell_{x}_{y}";
                cell.SetItemReference(shownInventory, x, y);
                cell.OnClick += OnCellClick;
                cells.Add(cell);
            }
        }
    }

    private void OnCellUpdated(NewItemOwnInstance item, ItemPosition pos)
    {
        cells.Find(cell => cell.X == pos.x && cell.Y == pos.y)?.UpdateIcon();
        RefreshItems();
    }

    private void OnTemporaryInventoryChanged(SyncList<ItemMetadata>.Operation op, int index, ItemMetadata oldItem, ItemMetadata newItem)
    {
        foreach (UI_DraggableTempItemIcon draggable in draggables)
        {
            Destroy(draggable.gameObject);
        }
        draggables.Clear();
        foreach (ItemMetadata item in shownInventory.temporaryInventory)
        {
            UI_DraggableTempItemIcon draggable = Instantiate(draggablePrefab, dropZone.draggableItemZone);
            draggable.name = "Dropped" + draggables.Count;
            draggable.transform.position = tempPositions.GetValueOrDefault(item.instanceID, dropZone.draggableItemZone.position);
            draggable.Inventory = shownInventory;
            draggable.InstanceID = item.instanceID;
            draggable.EntityID = item.entityID;
            draggables.Add(draggable);
        }
    }

    private void OnCellClick(PointerEventData.InputButton button, UI_NewInventoryIcon cell)
    {
        UI_NewItemPicker dragPicker = UIManager.Instance.GetElement<UI_NewItemPicker>();
        if (dragPicker.CurrentDraggable)
        {
            dropZone.HandleDrop(cell, null);
            dragPicker.PickDraggable(null, false);
            return;
        }
        UI_NewItemPicker_Controller picker = UIManager.Instance.GetElement<UI_NewItemPicker_Controller>();
        UI_NewInventoryIcon picked = picker.CurrentPickedUp;
        if (!picked)
        {
            if (cell.Item != null)
            {
                picker.PickItemIcon(cell, true);
            }
            return;
        }
        if (picked != cell)
        {
            cell.Inventory.Swap(picked.X, picked.Y, cell.X, cell.Y);
        }
        picker.PickItemIcon(null, false);
    }

    public void HighlightUniquePair(int instanceID)
    {
        foreach (UI_NewInventoryIcon cell in cells)
        {
            cell.iconImage.color = cell.Item != null && cell.Item.InstanceID == instanceID ? highlightColor : Color.white;
        }
    }

    public void UnhighlightUniquePair()
    {
        foreach (UI_NewInventoryIcon cell in cells)
        {
            cell.iconImage.color = Color.white;
        }
    }
}
