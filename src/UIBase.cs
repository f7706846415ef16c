using UnityEngine;

/// <summary>
/// Base of the UI panels, which UIManager hands out by type. Open shows the panel's object and
/// calls OnOpened; Close calls OnClosed and hides it. defaultSelectable is what gamepad focus
/// starts on.
/// </summary>
public class UIBase : MonoBehaviour
{
    public GameObject defaultSelectable;

    public bool IsOpened { get; private set; }

    /// <summary>Whether the panel, while open, takes the controls (UIManager.CurrentControlStack); an effect on screen does not.</summary>
    public virtual bool TakesControls => true;

    public RectTransform rectTransform => (RectTransform)transform;

    protected virtual void Awake()
    {
    }

    public void Open()
    {
        gameObject.SetActive(true);
        IsOpened = true;
        OnOpened();
    }

    public virtual void Close()
    {
        if (!IsOpened)
        {
            return;
        }
        IsOpened = false;
        OnClosed();
        gameObject.SetActive(false);
    }

    public virtual void OnOpened()
    {
    }

    public virtual void OnClosed()
    {
    }
}
