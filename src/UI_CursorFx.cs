using UnityEngine;

/// <summary>
/// A small effect that a UI element spawns around itself (a reward card's sparkles): Spawn shows it.
/// </summary>
public class UI_CursorFx : MonoBehaviour
{
    public void Spawn()
    {
        gameObject.SetActive(true);
    }
}
