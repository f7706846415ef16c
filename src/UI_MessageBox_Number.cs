using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A box that asks for an amount between min and max, starting at value: Up and Down change it,
/// Yes passes it to onYes and No calls onNo; both close the box.
/// </summary>
public class UI_MessageBox_Number : UIBase
{
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI valueText;

    private Action<int> onYes;
    private Action onNo;
    private int min;
    private int max;

    public int Value { get; private set; }

    public void Open(string message, Action<int> onYes, Action onNo, int value, int min, int max)
    {
        messageText.text = message;
        this.onYes = onYes;
        this.onNo = onNo;
        this.min = min;
        this.max = max;
        SetValue(value);
        Open();
    }

    public void Up()
    {
        SetValue(Value + 1);
    }

    public void Down()
    {
        SetValue(Value - 1);
    }

    public void Yes()
    {
        Close();
        onYes?.Invoke(Value);
    }

    public void No()
    {
        Close();
        onNo?.Invoke();
    }

    private void SetValue(int value)
    {
        Value = Mathf.Clamp(value, min, max);
        valueText.text = Value.ToString();
    }
}
