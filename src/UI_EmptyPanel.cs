/// <summary>
/// An empty panel that takes the controls, so nothing else opens during a scripted scene.
/// </summary>
public class UI_EmptyPanel : UIBase
{
}
