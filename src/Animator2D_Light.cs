using UnityEngine.Rendering.Universal;

/// <summary>
/// A 2D animator whose frames drive a light: the light it animates.
/// </summary>
public class Animator2D_Light : Animator2D_Basic
{
    public Light2D light2D;
}
