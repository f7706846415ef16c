using UnityEngine;

/// <summary>
/// A firework card: it flies straight on at the bullet's speed; given a fake target, it curves
/// toward that point (turnSpeed degrees a second) until the bullet's homing turns it to a unit.
/// </summary>
public class BulletMoveModule_FireworkHoming : BulletMoveModule
{
    public float turnSpeed = 540f;

    private bool hasFakeTarget;
    private Vector3 fakeTarget;

    public void TurnOnFakeTarget(Vector3 destPos)
    {
        fakeTarget = destPos;
        hasFakeTarget = true;
    }

    public override void Move(float elapsed)
    {
        hasFakeTarget &= !Bullet.IsSeeking;
        if (hasFakeTarget)
        {
            float angle = BratavexUtility.GetAngle(fakeTarget, transform.position);
            transform.eulerAngles = new Vector3(0f, 0f, Mathf.MoveTowardsAngle(transform.eulerAngles.z, angle, turnSpeed * Time.deltaTime));
        }
        transform.position += transform.rotation * Vector3.right * Bullet.speed * Time.deltaTime;
    }
}
