using System;

/// <summary>
/// Marks a method the animation calls by name at one of its frames (an animation event).
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class AnimatorEventAttribute : Attribute
{
}
