using UnityEngine;

/// <summary>
/// The drawn part of a unit: the body (inside its wrapper), its sprite, its state machine, its
/// shadow and its size, from which the centre used for aiming and effects is found.
/// </summary>
public class TopdownActor : MonoBehaviour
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

    public Vector3 Position_Center => transform.position + new Vector3(0f, CenterYPos);

    private void Awake()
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

    public void DestoryShadow()
    {
        if (Shadow)
        {
            Destroy(Shadow.gameObject);
            Shadow = null;
        }
    }
}
