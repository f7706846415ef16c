using UnityEngine;

/// <summary>
/// An elemental particle effect spread over a rectangle around a unit. ParticlePhase is 0 while
/// it plays and 1 once Stop was called; SetMatrix places it (ignored once stopping).
/// </summary>
public class ElementalParticle : MonoBehaviour
{
    public int ParticlePhase { get; private set; }

    public Vector2 Center { get; private set; }

    public Vector2 Size { get; private set; }

    public void SetMatrix(bool immediately, Vector2 center, Vector2 size)
    {
        if (ParticlePhase == 0)
        {
            Center = center;
            Size = size;
        }
    }

    public void Stop()
    {
        ParticlePhase = 1;
    }
}
