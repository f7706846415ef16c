using TMPro;
using UnityEngine;

/// <summary>
/// The tooltip of an item: its name and flavour text next to the opener's rect. The guide that
/// tells how to take a Sephirite reward shows while it is opened from a reward card.
/// </summary>
public class UI_ItemTooltip : UI_BaseTooltip
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    public GameObject sephiriteSelectGuide;

    public virtual void Open(IUITooltipOpener opener, RectTransform target, Vector2 offset, ItemEntity item)
    {
        nameText.text = item.Name;
        descriptionText.text = item.aFlavorText.ToString();
        OpenFor(opener, target, offset);
    }

    public void Open(IUITooltipOpener opener, RectTransform target, Vector2 offset, NewItemOwnInstance item)
    {
        Open(opener, target, offset, item.Entity);
    }

    public void ActivateSephiriteSelectGuide()
    {
        sephiriteSelectGuide.SetActive(true);
    }

    public override void OnClosed()
    {
        sephiriteSelectGuide.SetActive(false);
    }
}
