using TMPro;
using UnityEngine;

/// <summary>
/// The tooltip of plain texts: Open shows a content's title and text (or a passive's name and
/// stats) next to the opener's rect.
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

    /// <summary>A passive's tooltip: its name, and the stats one point adds.</summary>
    public void Open(IUITooltipOpener opener, RectTransform target, Vector2 offset, PassiveEntity passive)
    {
        Open(opener, target, offset, new SimpleTooltipObject(passive.aName.ToString(), string.Join("\n", passive.addStats.ConvertAll(stat => StatusDatabase.CreateStatusEntity(stat).ToString(false, false, true)))));
    }
}
