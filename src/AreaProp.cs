using UnityEngine;

/// <summary>
/// Base of the props placed in a floor's area (walls, reward boxes, selectors, orbs) that need no
/// network identity of their own. MapElementUse marks the prop's icon on the floor's map used (an
/// orb taken).
/// </summary>
public class AreaProp : MonoBehaviour
{
    public void MapElementUse()
    {
        if (UIManager.Instance)
        {
            UIManager.Instance.GetElement<UI_MapPanel>().UseIcon(transform, true);
        }
    }
}
