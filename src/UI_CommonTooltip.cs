using TMPro;
using UnityEngine;

/// <summary>
/// The tooltip of plain texts: Open shows a content's title and text next to the opener's rect.
/// </summary>
public class UI_CommonTooltip : UI_BaseTooltip
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;

    public void Open(IUITooltipOpener opener, RectTransform target, Vector2 offset, SimpleTooltipObject content)
    {
        titleText.text = content.title;
        descriptionText.text = content.description;
        OpenFor(opener, target, offset);
    }
}
