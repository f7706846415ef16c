using UnityEngine;

/// <summary>
/// How a top-down object is drawn: the body (inside its wrapper) with its sprite and state
/// machine, its shadow and its size, from which the centre used for effects is found. Pickups and
/// props carry it alone; a unit's TopdownActor is the same data.
/// </summary>
public class TopdownActorRenderingMetadata : MonoBehaviour
{
    public Transform bodyWrapper;
    public Transform body;
    public SpriteRenderer bodyRenderer;
    public Animator2D_Basic animator;
    public Vector2 size = new Vector2(1f, 1.5f);
    public TopdownShadow Shadow;

    private TopdownRigidbody topdownRigidbody;

    /// <summary>The body's height above the ground.</summary>
    public float YPos => topdownRigidbody ? topdownRigidbody.YPosition : 0f;

    /// <summary>The height of the body's centre above the ground.</summary>
    public float CenterYPos => YPos + size.y * 0.5f;

    protected virtual void Awake()
    {
        topdownRigidbody = GetComponent<TopdownRigidbody>();
    }

    public void SetActiveShadow(bool value)
    {
        if (Shadow)
        {
            Shadow.gameObject.SetActive(value);
        }
    }

    public void InactiveShadow()
    {
        SetActiveShadow(false);
    }
}
