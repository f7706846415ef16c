using System.Collections.Generic;
using UnityEngine;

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
    }

    public override void OnClosed()
    {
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
}
