using System;
using UnityEngine;

/// <summary>
/// A left/right selection of a value among valueCount: ChangeValue sets it, the arrows (Previous,
/// Next) step it round, and OnValueChanged tells the new value.
/// </summary>
public class UI_HorizontalSelectionBox : MonoBehaviour
{
    public int valueCount = 1;

    public int Value { get; private set; }

    public event Action<int> OnValueChanged;

    public void ChangeValue(int value)
    {
        Value = value;
        OnValueChanged?.Invoke(value);
    }

    public void Previous()
    {
        ChangeValue((Value + valueCount - 1) % valueCount);
    }

    public void Next()
    {
        ChangeValue((Value + 1) % valueCount);
    }
}
