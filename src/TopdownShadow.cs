using UnityEngine;

/// <summary>
/// The shadow drawn under a top-down actor.
/// </summary>
public class TopdownShadow : MonoBehaviour
{
    public SpriteRenderer SpriteRenderer => GetComponent<SpriteRenderer>();
}
