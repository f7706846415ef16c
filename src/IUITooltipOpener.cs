/// <summary>
/// A UI element that opens a tooltip about itself: Showing while its tooltip is up, LastTooltip the
/// one it opened.
/// </summary>
public interface IUITooltipOpener
{
    bool Showing { get; set; }
    UI_BaseTooltip LastTooltip { get; set; }
}
