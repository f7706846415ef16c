using UnityEngine;

/// <summary>
/// The warning of a spinning attack: a strip of size turning around its position from angle,
/// growing to its full length over scaleTime.
/// </summary>
public class UI_AOEWarning_MeleeAttackLine_Windmill : UI_AOEWarning
{
    public Vector2 size;
    public float angle;
    public float scaleTime;
}
