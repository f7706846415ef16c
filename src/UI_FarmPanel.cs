/// <summary>
/// The farm's ability panel, which the farm's ability stone opens.
/// </summary>
public class UI_FarmPanel : UIBase
{
}
