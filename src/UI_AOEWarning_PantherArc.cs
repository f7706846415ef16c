using UnityEngine;

/// <summary>
/// The warning of one quadrant of the Panther Rogue King's dagger spread: an arc turned by the
/// object's rotation, shown in its color for its time.
/// </summary>
public class UI_AOEWarning_PantherArc : UI_AOEWarning
{
    public void SetTime(float time)
    {
        this.time = time;
        elapsed = 0f;
    }

    public void SetColor(Color color)
    {
        this.color = color;
    }
}
