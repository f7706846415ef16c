using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An Animator2D_Basic that draws its states on several SpriteRenderers at once (the segments of a
/// barrier).
/// </summary>
public class Animator2D_MultipleSpriteRenderer : Animator2D_Basic
{
    public List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
}
