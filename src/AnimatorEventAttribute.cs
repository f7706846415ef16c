using System;

/// <summary>
/// Marks a method that an animation clip calls by its name (an animator event), so it is kept
/// though no code calls it.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class AnimatorEventAttribute : Attribute
{
}
