using UnityEngine;

/// <summary>
/// A sprite drawn over a unit's body: SetDamaged shows it for damagedTime seconds, the flash of a
/// hit.
/// </summary>
public class UnitOverlaySprite : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public float damagedTime = 0.1f;

    float remainingTime;

    public void SetDamaged()
    {
        remainingTime = damagedTime;
        spriteRenderer.enabled = true;
    }

    void Update()
    {
        if (remainingTime > 0f)
        {
            remainingTime -= Time.deltaTime;
            if (remainingTime <= 0f)
            {
                spriteRenderer.enabled = false;
            }
        }
    }
}
