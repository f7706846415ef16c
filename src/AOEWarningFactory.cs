/*
 * Builds the attack-warning shapes. Each method spawns its warning from UIManager.Pool at a point
 * chosen for that shape, passes the color and time to Initialize, then sets the fields that shape
 * uses. It returns the warning so the caller can keep working with it. The rectangle is placed at
 * the midpoint of its two points. The ellipse and circle are placed at to and keep from. The other
 * shapes are placed at their first point.
 */
using UnityEngine;

/// <summary>
/// Spawns the attack warnings from UIManager.Pool, placed, sized, colored and timed.
/// </summary>
public static class AOEWarningFactory
{
    /// <summary>
    /// Red at half opacity; the Askard glitch echoes pass it for their hostile warnings.
    /// </summary>
    public static readonly Color HostileWarningColor = new Color(1f, 0.15f, 0.15f, 0.5f);

    public static UI_AOEWarning_RangeAttackLine CreateAoe_RangeAttackLine(Vector2 from, Vector2 to, Color color, float time = 0f)
    {
        UI_AOEWarning_RangeAttackLine warning = UIManager.Pool.Spawn<UI_AOEWarning_RangeAttackLine>(from);
        warning.Initialize(color, time);
        warning.SetFromTo(from, to);
        return warning;
    }

    public static UI_AOEWarning_MeleeAttackLine CreateAoe_MeleeAttackLine(Vector2 position, Vector2 size, float angle, float time, float scaleTime, Color color)
    {
        UI_AOEWarning_MeleeAttackLine warning = UIManager.Pool.Spawn<UI_AOEWarning_MeleeAttackLine>(position);
        warning.Initialize(color, time);
        // The melee line's second duration goes into scaleTime, separate from the time given to
        // Initialize.
        warning.scaleTime = scaleTime;
        warning.SetMatrix(size, angle);
        return warning;
    }

    public static UI_AOEWarning_MeleeAttackLine_Windmill CreateAoe_MeleeAttackLine_Windmill(Vector2 position, Vector2 size, float angle, float warningSec, float attackSec, Color color)
    {
        UI_AOEWarning_MeleeAttackLine_Windmill warning = UIManager.Pool.Spawn<UI_AOEWarning_MeleeAttackLine_Windmill>(position);
        warning.Initialize(color, warningSec);
        warning.size = size;
        warning.angle = angle;
        // For the windmill, warningSec goes to Initialize and attackSec becomes scaleTime.
        warning.scaleTime = attackSec;
        return warning;
    }

    public static UI_AOEWarning_Rectangle CreateAoe_Rectangle(Vector2 from, Vector2 to, Color color, Vector2 size, float time)
    {
        // Example: from (0,0) and to (4,2) place the rectangle at (2,1). The two points are not
        // stored on the warning, only its size.
        UI_AOEWarning_Rectangle warning = UIManager.Pool.Spawn<UI_AOEWarning_Rectangle>((from + to) * 0.5f);
        warning.Initialize(color, time);
        warning.size = size;
        return warning;
    }

    public static UI_AOEWarning_Ellipse CreateAoe_Ellipse(Vector2 from, Vector2 to, Color color, float radius, float time)
    {
        // Placed at the target point to, with from kept on the warning.
        UI_AOEWarning_Ellipse warning = UIManager.Pool.Spawn<UI_AOEWarning_Ellipse>(to);
        warning.Initialize(color, time);
        warning.from = from;
        warning.radius = radius;
        return warning;
    }

    public static UI_AOEWarning_Arc CreateAoe_Arc(Vector2 position, Vector2 target, float angle, Color color, float time)
    {
        UI_AOEWarning_Arc warning = UIManager.Pool.Spawn<UI_AOEWarning_Arc>(position);
        warning.Initialize(color, time);
        warning.target = target;
        warning.angle = angle;
        return warning;
    }

    public static UI_AOEWarning_Circle CreateAoe_Circle(Vector2 from, Vector2 to, Color color, float radius, float time)
    {
        UI_AOEWarning_Circle warning = UIManager.Pool.Spawn<UI_AOEWarning_Circle>(to);
        warning.Initialize(color, time);
        warning.from = from;
        warning.radius = radius;
        return warning;
    }
}
