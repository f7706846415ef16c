using System;
using TMPro;

/// <summary>
/// A yes/no box for a destructive choice. Open shows the message; Yes or No (the buttons' clicks)
/// closes the box and then runs that answer's action.
/// </summary>
public class UI_MessageBox_YesNo_Negative : UIBase
{
    public TextMeshProUGUI messageText;

    private Action onYes;
    private Action onNo;

    public void Open(string message, Action onYes, Action onNo)
    {
        messageText.text = message;
        this.onYes = onYes;
        this.onNo = onNo;
        Open();
    }

    public void Yes()
    {
        Answer(onYes);
    }

    public void No()
    {
        Answer(onNo);
    }

    private void Answer(Action action)
    {
        onYes = null;
        onNo = null;
        Close();
        action?.Invoke();
    }
}
