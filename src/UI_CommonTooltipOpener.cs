using UnityEngine;

/// <summary>
/// Opens a tooltip with tooltipContext over its object while the pointer is on it; UpdateTooltipData
/// takes a changed context into the text shown (TooltipText).
/// </summary>
public class UI_CommonTooltipOpener : MonoBehaviour
{
    public LocalizedString tooltipContext = new LocalizedString("");

    public string TooltipText { get; private set; } = "";

    public void UpdateTooltipData()
    {
        TooltipText = tooltipContext.ToString();
    }
}
