using UnityEngine;

/// <summary>
/// An item a unit holds in hand and uses (a throwing weapon).
/// </summary>
public class WieldingItem : MonoBehaviour
{
}
