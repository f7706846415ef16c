using UnityEngine;

/// <summary>
/// The part of MeleeCollision that units warn with: the hitbox's extent.
/// </summary>
public partial class MeleeCollision
{
    /// <summary>The hitbox's extent when fired at angle: x across the attack, y along it.</summary>
    public Vector2 GetSize(float angle)
    {
        if (TryGetComponent(out BoxCollider2D box))
        {
            return new Vector2(box.size.y, box.size.x);
        }
        return TryGetComponent(out CircleCollider2D circle) ? Vector2.one * circle.radius * 2f : Vector2.zero;
    }
}
