using UnityEngine;

/// <summary>
/// A 2D light whose size follows scaleMultiplier (0 puts it out, 1 gives its full size); its owner
/// grows and shrinks it.
/// </summary>
public class WavingLight2D : MonoBehaviour
{
    public float scaleMultiplier = 1f;

    private void Update()
    {
        transform.localScale = Vector3.one * scaleMultiplier;
    }
}
