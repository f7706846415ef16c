using UnityEngine;

/// <summary>
/// Base of the props placed in a floor's area (walls, reward boxes, selectors) that need no network
/// identity of their own.
/// </summary>
public class AreaProp : MonoBehaviour
{
}
