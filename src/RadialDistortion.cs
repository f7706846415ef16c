using UnityEngine;

/// <summary>
/// The camera's radial distortion effect: Play starts a ripple at a world position whose
/// strength (by Type) fades out over the effect's duration.
/// </summary>
public class RadialDistortion : MonoBehaviour
{
    public enum Type
    {
        VeryWeak,
        Weak,
        Strong
    }

    public float duration = 0.5f;
    public float[] strengthByType = { 0.25f, 0.5f, 1f };

    public Vector3 Center { get; private set; }
    public float Strength { get; private set; }

    public void Play(Vector3 position, Type type = Type.Weak)
    {
        Center = position;
        Strength = strengthByType[(int)type];
    }

    void Update()
    {
        Strength = Mathf.MoveTowards(Strength, 0f, strengthByType[(int)Type.Strong] / duration * Time.deltaTime);
    }
}
