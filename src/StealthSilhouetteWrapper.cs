using UnityEngine;

/// <summary>
/// The black outline the Panther Rogue King leaves as it steps into or out of stealth: a copy of
/// its body sprite that fades out when stealth starts and fades in when it ends, then is removed.
/// </summary>
public class StealthSilhouetteWrapper : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public float duration = 0.3f;

    private bool fadeOut;
    private float elapsed;

    public void Initialize(Sprite sprite, bool stealth, Vector3 scale)
    {
        spriteRenderer.sprite = sprite;
        transform.localScale = scale;
        fadeOut = stealth;
        elapsed = 0f;
        Update();
    }

    private void Update()
    {
        float t = Mathf.Clamp01(elapsed / duration);
        spriteRenderer.color = new Color(0f, 0f, 0f, fadeOut ? 1f - t : t);
        elapsed += Time.deltaTime;
        if (elapsed > duration)
        {
            Destroy(gameObject);
        }
    }
}
