using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An item's icon in a UI list (a chosen slot of the mystic pot, an entry of the item box). SetItem
/// shows the item and keeps what a click does: a click on its button runs that with the pointer
/// button and this icon, unless SetIgnoreOnClick turned clicks off.
/// </summary>
public class UI_ItemIcon : MonoBehaviour
{
    public Button button;

    public ItemMetadata Item { get; private set; }

    private Action<PointerEventData.InputButton, UI_ItemIcon> onClick;
    private bool ignoreOnClick;

    private void Awake()
    {
        button.onClick.AddListener(() => Click(PointerEventData.InputButton.Left));
    }

    public void SetItem(ItemMetadata item, Action<PointerEventData.InputButton, UI_ItemIcon> onClick)
    {
        Item = item;
        this.onClick = onClick;
        ignoreOnClick = false;
    }

    public void SetIgnoreOnClick(bool ignore)
    {
        ignoreOnClick = ignore;
    }

    private void Click(PointerEventData.InputButton pointer)
    {
        if (!ignoreOnClick)
        {
            onClick?.Invoke(pointer, this);
        }
    }
}
