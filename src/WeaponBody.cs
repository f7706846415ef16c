using UnityEngine;

/// <summary>
/// A drawn part of a weapon: its sprite, the stencil sprite that outlines it and the areas of its
/// blade (where a blade effect burns) and of its hilt (where a charm's glow sits).
/// </summary>
public class WeaponBody : MonoBehaviour
{
    public SpriteRenderer weaponSpriteRenderer;
    public SpriteRenderer weaponStencilRenderer;
    public BoxCollider2D bladeArea;
    public BoxCollider2D hiltArea;
}
