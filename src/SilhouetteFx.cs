using UnityEngine;

/// <summary>
/// Pooled afterimage: shows a copy of a sprite that fades out over a duration and then goes
/// back to the pool.
/// </summary>
public class SilhouetteFx : ObjectPoolable
{
    public static SingleObjectPoolingFactory<SilhouetteFx> Pool;

    public SpriteRenderer spriteRenderer;

    private Color color;
    private float duration;
    private float elapsed;

    public override void OnSpawn()
    {
        elapsed = 0f;
        duration = 0f;
    }

    public override void OnDespawn()
    {
        spriteRenderer.sprite = null;
    }

    /// <summary>
    /// Shows sprite tinted by color at scale; its alpha falls linearly to 0 over duration seconds.
    /// </summary>
    public void SetSprite(Sprite sprite, Color color, Vector3 scale, float duration = 0.4f)
    {
        spriteRenderer.sprite = sprite;
        spriteRenderer.color = color;
        transform.localScale = scale;
        this.color = color;
        this.duration = duration;
        elapsed = 0f;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
        {
            Despawn();
            return;
        }
        spriteRenderer.color = new Color(color.r, color.g, color.b, color.a * (1f - elapsed / duration));
    }
}
