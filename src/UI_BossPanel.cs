/// <summary>
/// The boss's name banner, open while a boss shows itself.
/// </summary>
public class UI_BossPanel : UIBase
{
}
