using UnityEngine;

/// <summary>
/// A drawn part of a weapon: its sprite and the stencil sprite that outlines it.
/// </summary>
public class WeaponBody : MonoBehaviour
{
    public SpriteRenderer weaponSpriteRenderer;
    public SpriteRenderer weaponStencilRenderer;
}
