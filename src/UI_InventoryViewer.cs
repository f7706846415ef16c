/*
 * Shows the cells of one grid inventory, taken from a safe, an item chest or a bare grid
 * inventory, as a grid of prebuilt icons and handles clicks on them. One of the three Open
 * overloads records the source and the opening actor. OnOpened then binds each inventory cell to
 * an icon and subscribes to the inventory's client update event. OnClosed undoes those
 * subscriptions and forgets the source. Taking items is sent as commands on the opening actor only
 * for safes; the other sources get a system message instead.
 */
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_InventoryViewer : UIBase
{
    public UI_NewInventoryIcon[] icons = new UI_NewInventoryIcon[0];
	public LocalizedString itemAcquired = new LocalizedString("UI_Notification_ItemAcquired");
	
	public LocalizedString hasSameUniqueText = new LocalizedString("SystemMessage_UniqueEffectOverlapped");
	public LocalizedString inventoryFullText = new LocalizedString("SystemMessage_InventoryFull");
	public LocalizedString limitQuantityText = new LocalizedString("SystemMessage_ItemLimitQuantity");
	public LocalizedString hasConnectedUniqueItemText = new LocalizedString("SystemMessage_HasConnectedUniqueItem");
	public LocalizedString uniquePairLevelOverText = new LocalizedString("SystemMessage_UniquePairLevelOver");

	public RectTransform lockedRoot;
	public LocalizedString lockedString = new LocalizedString("UI_InventoryPanel_Locked");

	[Header("AcquireAllButton")]
	public LocalizedString acquireAllString = new LocalizedString("UI_InventoryPanel_AcquireAll");
	public TextMeshProUGUI acquireButtonText;

	public StudioEventEmitter lockedSoundEvent;
	public StudioEventEmitter unlockSoundEvent;

	
	private GridInventory gridInventory;
	private ItemChest itemChest;
	private Safe safe;

	


	/// <summary>
	/// Resolves the active source by priority: a safe wins over an item chest, which wins over a
	/// plain grid inventory. The Open overloads null the other two fields, so normally only one is
	/// set. After OnClosed all three are null, so this returns null.
	/// </summary>
	private GridInventory Inventory
	{
		get
		{
			if(safe)
            {
				return safe.Inventory;
            }
			if(itemChest)
            {
				return itemChest.inventory;
            }
			return gridInventory;
		}
	}


	private UnitAvatar opened;
	private UI_NewInventoryIcon[,] slot;


	/// <summary>
	/// Each overload sets exactly one source and clears the other two before opening, so a source
	/// left over from an earlier Open cannot win the Inventory priority.
	/// </summary>
	public void Open(GridInventory inventory, UnitAvatar openedActor)
    {
		gridInventory = inventory;
		itemChest = null;
		safe = null;
		opened = openedActor;

		Open();
	}

	public void Open(ItemChest inventory, UnitAvatar openedActor)
	{
		gridInventory = null;
		itemChest = inventory;
		safe = null;
		opened = openedActor;

		Open();
	}


	public void Open(Safe inventory, UnitAvatar openedActor)
	{
		gridInventory = null;
		itemChest = null;
		safe = inventory;
		opened = openedActor;

		Open();
	}


	public override void OnOpened()
    {
        base.OnOpened();

		if(!Inventory)
        {
			return;
        }

		lockedSoundEvent.transform.position = Inventory.transform.position;
		unlockSoundEvent.transform.position = Inventory.transform.position;

		Inventory.OnItemUpdatedForClient += OnItemUpdated;
		// All icons are hidden first and only those mapped to a cell are shown again, so icons
		// past the inventory's cell count stay hidden. The icons array needs an entry for every
		// index PosToIdx can return.
		foreach (var inven in icons)
		{
			inven.gameObject.SetActive(false);
		}
		slot = new UI_NewInventoryIcon[Inventory.Width, Inventory.Height];
		for (sbyte x = 0; x < Inventory.Width; ++x)
		{
			for (sbyte y = 0; y < Inventory.Height; ++y)
			{
				int index = Inventory.PosToIdx(x, y);
				icons[index].gameObject.SetActive(true);
				slot[x, y] = icons[index];
				slot[x, y].SetItemReference(Inventory, x, y);
				slot[x, y].OnSelected += OpenItemTooltip;
				// Click handling is wired only when an actor opened the viewer. OnClosed checks
				// the same field before unsubscribing, so opened must not change while the viewer
				// is open.
				if (opened != null)
                {
                    slot[x, y].OnClick += OnButtonClicked;
                }
			}
		}
	}

    public override void OnClosed()
    {
        base.OnClosed();

		for (int x = 0; slot != null && x < slot.GetLength(0); ++x)
		{
			for (int y = 0; y < slot.GetLength(1); ++y)
			{
                if (opened != null)
                {
                    slot[x, y].OnClick -= OnButtonClicked;
                }
                slot[x, y].OnSelected -= OpenItemTooltip;
			}
		}
		slot = null;

		// This unsubscribes before the source fields are cleared below, because Inventory resolves
		// through them and would return null afterwards.
		if(Inventory != null)
        {
			Inventory.OnItemUpdatedForClient -= OnItemUpdated;
		}

		safe = null;
		itemChest = null;
		gridInventory = null;
		opened = null;
	}

	public void AcquireAll()
    {
		Debug.Log("Add All Item To Actor (Client Request)");

		if (safe)
        {
			opened.CmdAcquireAllItemFromSafe(safe);
		}
		else if (itemChest || gridInventory)
        {
			// Chests and plain grid inventories get only a two-second system message here.
			UIManager.Instance.GetElement<UI_SystemMessage>().Open("ACQUIRE_ALL_NOT_DEVELOPED", 2f);
		}

	}

	private void OnItemUpdated(NewItemOwnInstance item, ItemPosition pos)
    {
		slot[pos.x, pos.y].UpdateIcon();
		// A cell that became empty is also hidden after its icon refresh.
		if (slot[pos.x, pos.y].Item == null)
		{
			slot[pos.x, pos.y].Showing = false;
		}
	}

	private void OnButtonClicked(PointerEventData.InputButton button, UI_NewInventoryIcon icon)
    {
		// Clicks on empty cells are ignored, and any mouse button counts.
		if(icon.Item == null)
        {
			return;
        }

		if (safe)
        {
			opened.CmdAcquireItemFromSafe(safe, icon.X, icon.Y);
		}
		else if(itemChest || gridInventory)
        {
			UIManager.Instance.GetElement<UI_SystemMessage>().Open("ACQUIRE_ITEM_NOT_DEVELOPED", 2f);
		}
	}

	private void OpenItemTooltip(UI_NewInventoryIcon icon)
    {
		// Charms and stone tablets get their own tooltip types, while identifiable items and every
		// other type share the generic item tooltip. Each tooltip is anchored to the icon's rect
		// at half its size delta.
		if(icon.Item != null)
        {
			if(icon.Item.Entity.type == EItemType.Charm)
            {
				UIManager.Instance.GetElement<UI_CharmTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
			}
			else if(icon.Item.Entity.type == EItemType.StoneTablet)
            {
				UIManager.Instance.GetElement<UI_StoneTabletTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
			}
			else if(icon.Item.Entity.type == EItemType.Identifiable)
            {
				UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
			}
			else
            {
				UIManager.Instance.GetElement<UI_ItemTooltip>().Open(icon, icon.rectTransform, icon.rectTransform.sizeDelta * 0.5f, icon.Item);
			}
		}
	}
}
