using UnityEngine;

/// <summary>
/// The warning of Askard's laser sweep: an arc of angle degrees, turned by the object's rotation,
/// that fills clockwise or counter-clockwise at speed degrees a second and despawns once full.
/// </summary>
public class UI_AOEWarning_AskardLaser : UI_AOEWarning
{
    public float angle;
    public float speed;
    public bool clockwise;

    public void SetAngle(float angle, float speed)
    {
        this.angle = angle;
        this.speed = speed;
        time = angle / speed;
        elapsed = 0f;
    }

    public void SetColor(Color color)
    {
        this.color = color;
    }

    public void SetClockwise(bool clockwise)
    {
        this.clockwise = clockwise;
    }
}
