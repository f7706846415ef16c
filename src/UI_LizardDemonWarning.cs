using UnityEngine;

/// <summary>
/// The lizard demon's warning of its second blast: a box placed inside the arena that fades out
/// over its fade time, then is gone.
/// </summary>
public class UI_LizardDemonWarning : MonoBehaviour
{
    public Color color;
    public Vector2 boxPosition;
    private float fadeTime;
    private float elapsed;

    public void SetFadeTime(float time)
    {
        fadeTime = time;
        elapsed = 0f;
    }

    public void SetColor(Color color)
    {
        this.color = color;
    }

    public void SetBoxPosition(Vector2 localPosition)
    {
        boxPosition = localPosition;
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        color.a = fadeTime > 0f ? Mathf.Clamp01(1f - elapsed / fadeTime) : 0f;
        if (elapsed >= fadeTime)
        {
            Destroy(gameObject);
        }
    }
}
