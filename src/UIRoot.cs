using UnityEngine;

/// <summary>One of the UI roots under UIManager (by type): the parent of the UI made at run time, which MakeVisible shows or hides as a whole.</summary>
public class UIRoot : MonoBehaviour
{
    public EUIObjectPoolingParent type;

    public bool IsVisible { get; private set; } = true;

    public void MakeVisible(bool visible)
    {
        IsVisible = visible;
        gameObject.SetActive(visible);
    }
}
