/// <summary>
/// The blue ring drawn around the screen's edge while a charm's full-health bonus is on.
/// </summary>
public class UI_BlueRingEffect : UIBase
{
    public override bool TakesControls => false;
}
