using UnityEngine;

/// <summary>
/// The tooltip of a stone tablet: an item tooltip that can show the tablet turned (quarter turns)
/// and the guide that tells how to rotate it.
/// </summary>
public class UI_StoneTabletTooltip : UI_ItemTooltip
{
    public GameObject rotateGuide;

    public int CustomRotation { get; private set; }

    public void ActivateRotateGuide()
    {
        rotateGuide.SetActive(true);
    }

    public void SetCustomRotation(int rotation)
    {
        CustomRotation = rotation;
    }

    public override void OnClosed()
    {
        base.OnClosed();
        rotateGuide.SetActive(false);
    }
}
