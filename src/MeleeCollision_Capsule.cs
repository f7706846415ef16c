using UnityEngine;

/// <summary>
/// A melee collision shaped as a capsule of size (width, length).
/// </summary>
public class MeleeCollision_Capsule : MeleeCollision
{
    public Vector2 size = new Vector2(1f, 1f);
}
