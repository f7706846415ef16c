/// <summary>
/// A UI element that opens and closes by itself, without deriving from UIBase.
/// </summary>
public interface IUIBase
{
    bool IsOpened { get; }
    void Open();
    void Close();
}
