using UnityEngine;

/// <summary>
/// Something that turns toward a point: a weapon or a weapon controller.
/// </summary>
public interface IAimable
{
    void Aim(Vector2 position);
}
