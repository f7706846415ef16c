using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One cell of an inventory grid on screen: SetItemReference binds it to a GridInventory's cell
/// (X, Y), Item is the item held there, and UpdateIcon shows its icon and quantity. A click on the
/// cell raises OnClick with the pointer button, being selected raises OnSelected (the screens open
/// the item's tooltip); Showing while that tooltip is up.
/// </summary>
public class UI_NewInventoryIcon : MonoBehaviour, IPointerClickHandler, ISelectHandler, IUITooltipOpener
{
    public Image iconImage;
    public TextMeshProUGUI quantityText;

    public GridInventory Inventory { get; private set; }
    public sbyte X { get; private set; }
    public sbyte Y { get; private set; }

    public NewItemOwnInstance Item => Inventory ? Inventory.FindItem(X, Y) : null;

    public bool Showing { get; set; }
    public UI_BaseTooltip LastTooltip { get; set; }

    public RectTransform rectTransform => (RectTransform)transform;

    public event Action<PointerEventData.InputButton, UI_NewInventoryIcon> OnClick;
    public event Action<UI_NewInventoryIcon> OnSelected;

    public void SetItemReference(GridInventory inventory, sbyte x, sbyte y)
    {
        Inventory = inventory;
        X = x;
        Y = y;
        UpdateIcon();
    }

    public void UpdateIcon()
    {
        NewItemOwnInstance item = Item;
        iconImage.sprite = item != null && item.Entity ? item.Entity.Icon : null;
        quantityText.text = item != null && item.Quantity > 1 ? item.Quantity.ToString() : "";
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick?.Invoke(eventData.button, this);
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnSelected?.Invoke(this);
    }
}
