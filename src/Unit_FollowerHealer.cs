/*
 * Drives the healer's staff. Until healing is ready, the staff drifts back to the shoulder. Once
 * ready, it circles the shoulder at radius, spinning with the facing direction, and StartHeal
 * restarts the circle at -90. MoveTowards limits the staff to Time.deltaTime per frame.
 */
using Mirror;
using UnityEngine;

public class Unit_FollowerHealer : Unit_Doctor
{
    [Header("Follower Healer")]
    public Transform staff;

    public float radius = (1.0f / 16);
    public float angleSpeed = 360.0f;

    protected override void Update()
    {
        base.Update();

        if (staff)
        {
            Vector3 staffLocalPosition = staff.localPosition;
            if (!isHealReady)
            {
                staff.localPosition = Vector3.MoveTowards(staffLocalPosition, shoulder.transform.localPosition, Time.deltaTime);
                return;
            }

            angle += angleSpeed * TopdownRigidbody.Direction * Time.deltaTime;
            staff.localPosition = Vector3.MoveTowards(staffLocalPosition, shoulder.transform.localPosition + (BratavexUtility.GetVector3FromAngle(angle) * radius), Time.deltaTime);
        }
    }

    public override void StartHeal()
    {
        base.StartHeal();

        angle = -90.0f;
    }

    private float angle = -90.0f;
}
