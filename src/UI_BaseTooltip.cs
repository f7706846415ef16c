using UnityEngine;

/// <summary>
/// Base of the tooltips: opened by an IUITooltipOpener next to its rect, it stays while the opener
/// is showing it (Showing) and closes once the opener stops or another opener takes it.
/// </summary>
public class UI_BaseTooltip : UIBase
{
    protected IUITooltipOpener opener;

    protected void OpenFor(IUITooltipOpener opener, RectTransform target, Vector2 offset)
    {
        if (this.opener != null && this.opener != opener)
        {
            this.opener.Showing = false;
        }
        this.opener = opener;
        opener.Showing = true;
        opener.LastTooltip = this;
        transform.position = target.position + (Vector3)offset;
        Open();
    }

    protected virtual void Update()
    {
        if (IsOpened && (opener == null || !opener.Showing))
        {
            opener = null;
            Close();
        }
    }
}
