using UnityEngine;

/// <summary>
/// An Animator2D_Basic that draws on one SpriteRenderer, whose drawn size can be read and set (an
/// effect stretched between two points, such as a lightning line).
/// </summary>
public class Animator2D_SpriteRenderer : Animator2D_Basic
{
    public SpriteRenderer spriteRenderer;

    /// <summary>Makes its sprites see-through as the options ask (SpriteFx's rule).</summary>
    public void SetTransparentOnMultiplayer(bool isTransparent, int ownerIndex)
    {
        SpriteFx.SetTransparentOnMultiplayer(gameObject, isTransparent, ownerIndex);
    }

    public Vector2 GetSize()
    {
        return spriteRenderer.size;
    }

    public void SetSize(Vector2 size)
    {
        spriteRenderer.size = size;
    }
}
