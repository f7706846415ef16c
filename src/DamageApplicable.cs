using UnityEngine;

/// <summary>
/// A creature that legacy weapons (Weapon) belong to; its combat behaviour sits beside it.
/// </summary>
public class DamageApplicable : MonoBehaviour
{
}
