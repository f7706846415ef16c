using UnityEngine;

/// <summary>
/// The HUD piece of one effect on the player (a charm's or a buff's): the prefab a charm names for
/// its effect's icon, fill and value.
/// </summary>
public class UI_EffectHUD_Basic : MonoBehaviour
{
}
