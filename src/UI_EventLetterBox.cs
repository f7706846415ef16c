/// <summary>
/// The black bars at the top and bottom of the screen during a scripted scene.
/// </summary>
public class UI_EventLetterBox : UIBase
{
}
