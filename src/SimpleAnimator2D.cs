using UnityEngine;

/// <summary>
/// Plays its sprites once, one every frameTime seconds, on its SpriteRenderer; ResetIdx plays
/// them again from the first.
/// </summary>
public class SimpleAnimator2D : MonoBehaviour
{
    public Sprite[] sprites = new Sprite[0];
    public float frameTime = 0.05f;

    private int idx;
    private float elapsed;

    public void ResetIdx()
    {
        idx = 0;
        elapsed = 0f;
        Show();
    }

    private void Update()
    {
        if (idx >= sprites.Length - 1 || (elapsed += Time.deltaTime) < frameTime)
        {
            return;
        }
        elapsed = 0f;
        idx++;
        Show();
    }

    private void Show()
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer && idx < sprites.Length)
        {
            spriteRenderer.sprite = sprites[idx];
        }
    }
}
