/// <summary>
/// An Animator2D_Basic on a UI image (a panel's animated background).
/// </summary>
public class Animator2D_UI : Animator2D_Basic
{
}
