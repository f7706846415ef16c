using UnityEngine;

/// <summary>
/// The tooltip of a charm: an item tooltip that also lists the charm's categories with their combo
/// effects for the observed player's inventory (categorySet, a UI_ItemCategoryViewer), shown while
/// ActivateCategorySet turns it on.
/// </summary>
public class UI_CharmTooltip : UI_ItemTooltip
{
    public UI_ItemCategoryViewer categorySet;

    public override void Open(IUITooltipOpener opener, RectTransform target, Vector2 offset, ItemEntity item)
    {
        PlayerAvatar observer = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        if (observer)
        {
            categorySet.Initialize(item, observer.Inventory, true, false, null);
        }
        base.Open(opener, target, offset, item);
    }

    public void ActivateCategorySet(bool active)
    {
        if (active)
        {
            categorySet.Open();
        }
        else
        {
            categorySet.Close();
        }
    }
}
