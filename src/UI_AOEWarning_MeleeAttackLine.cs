using UnityEngine;

/// <summary>
/// The warning of a swing or charge: a strip size.x wide and size.y long from its position,
/// turned to angle, that grows to its full length over scaleTime unless TurnOffScale stops it.
/// </summary>
public class UI_AOEWarning_MeleeAttackLine : UI_AOEWarning
{
    public Vector2 size;
    public float angle;
    public float scaleTime;
    private bool scaling = true;

    /// <summary>The share of its length the strip shows now.</summary>
    public float Scale => scaling && scaleTime > 0f ? Mathf.Clamp01(elapsed / scaleTime) : 1f;

    public override void OnSpawn()
    {
        base.OnSpawn();
        scaling = true;
    }

    public void SetAngle(float angle)
    {
        this.angle = angle;
        transform.eulerAngles = new Vector3(0f, 0f, angle);
    }

    public void SetMatrix(Vector2 size, float angle)
    {
        this.size = size;
        SetAngle(angle);
    }

    public void TurnOffScale()
    {
        scaling = false;
    }
}
