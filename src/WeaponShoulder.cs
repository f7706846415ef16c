using UnityEngine;

/// <summary>
/// A pivot on the avatar that a weapon or the magic hand hangs from. The controller turns it
/// toward the aim; swingPoint is where swings and spells start. Aimed upward, the held weapon
/// goes behind the body, else it is in front.
/// </summary>
public class WeaponShoulder : MonoBehaviour
{
    public Transform swingPoint;
    public Vector2 aimedPosition;

    public bool IsFront { get; private set; } = true;
    /// <summary>Where the shoulder sits on its holder.</summary>
    public Vector2 Position => transform.localPosition;

    public void Aim(bool upside)
    {
        IsFront = !upside;
    }

    /// <summary>Puts the shoulder at position on its holder.</summary>
    public void SetPosition(Vector2 position)
    {
        transform.localPosition = position;
    }
}
