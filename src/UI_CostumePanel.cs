/// <summary>
/// The costume wardrobe of the town, which the costume selector opens.
/// </summary>
public class UI_CostumePanel : UIBase
{
}
