using UnityEngine;

/// <summary>
/// A laser beam: it stays where it was spawned, turned to the angle its owner sets, and hits what
/// its collider crosses once the delay before it becomes active has passed.
/// </summary>
public class BulletMoveModule_Laser : BulletMoveModule
{
    public float delayActiveTime;

    private bool active;

    public override bool CanAttack => active;
    public override bool EndsOnHit => false;

    public void SetDelayActiveTime(float time)
    {
        delayActiveTime = time;
    }

    public void SetLaserAngle(float angle)
    {
        transform.eulerAngles = new Vector3(0f, 0f, angle);
    }

    public override void Move(float elapsed)
    {
        active = elapsed >= delayActiveTime;
    }
}
