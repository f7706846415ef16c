using UnityEngine;

/// <summary>
/// A sprite laid over a body (a charge glow): ratio, from 0 to 1, is how strongly it shows, as its
/// renderer's alpha.
/// </summary>
public class CommonOverlaySprite : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public float ratio;

    private void LateUpdate()
    {
        Color color = spriteRenderer.color;
        color.a = ratio;
        spriteRenderer.color = color;
    }
}
