using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An item taken out of the grid into the inventory's temporary storage, shown beside the grid
/// where it was dropped until it is put back into a cell or thrown away: its instance, its item and
/// the rotation it is placed with. A click picks it up (UI_NewItemPicker) to put it into a cell.
/// </summary>
public class UI_DraggableTempItemIcon : MonoBehaviour, IPointerClickHandler
{
    public GridInventory Inventory { get; set; }
    public int InstanceID { get; set; }
    public int EntityID { get; set; }
    public int Rotation { get; set; }

    public void OnPointerClick(PointerEventData eventData)
    {
        UIManager.Instance.GetElement<UI_NewItemPicker>().PickDraggable(this, true);
    }
}
