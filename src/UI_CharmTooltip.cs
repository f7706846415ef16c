using UnityEngine;

/// <summary>
/// The tooltip of a charm: an item tooltip that can also list the charm's category set.
/// </summary>
public class UI_CharmTooltip : UI_ItemTooltip
{
    public GameObject categorySet;

    public void ActivateCategorySet(bool active)
    {
        categorySet.SetActive(active);
    }
}
