/// <summary>
/// The fruit-skewer stall's panel, where a player picks the skewers for the next run.
/// </summary>
public class UI_FruitSkewerPanel : UIBase
{
}
