using UnityEngine;

/// <summary>
/// A lobbed shell: it travels from its start to its target position in moveTime seconds, out of
/// reach in the air, and hits only as it lands there, where it ends.
/// </summary>
public class BulletMoveModule_Howitzer : BulletMoveModule
{
    public float moveTime = 1f;

    private bool landed;

    public override bool CanAttack => landed;

    public override void Move(float elapsed)
    {
        landed = elapsed >= moveTime;
        transform.position = Vector2.Lerp(Bullet.startPosition, Bullet.targetPosition, elapsed / moveTime);
        if (landed)
        {
            SetDestroyTime(elapsed);
        }
    }
}
