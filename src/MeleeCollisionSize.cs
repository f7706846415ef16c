using UnityEngine;

/// <summary>
/// The extent of a melee hitbox, which units warn with (MeleeCollision.GetSize).
/// </summary>
public static class MeleeCollisionSize
{
    /// <summary>The hitbox's extent when fired at angle: x across the attack, y along it.</summary>
    public static Vector2 GetSize(this MeleeCollision collision, float angle)
    {
        if (collision.TryGetComponent(out BoxCollider2D box))
        {
            return new Vector2(box.size.y, box.size.x);
        }
        return collision.TryGetComponent(out CircleCollider2D circle) ? Vector2.one * circle.radius * 2f : Vector2.zero;
    }
}
