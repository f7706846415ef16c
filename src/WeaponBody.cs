using UnityEngine;

/// <summary>
/// A drawn part of a weapon: its sprite, the stencil sprite that outlines it and the area of its
/// blade (where a blade effect burns).
/// </summary>
public class WeaponBody : MonoBehaviour
{
    public SpriteRenderer weaponSpriteRenderer;
    public SpriteRenderer weaponStencilRenderer;
    public BoxCollider2D bladeArea;
}
