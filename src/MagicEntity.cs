using UnityEngine;

/// <summary>
/// A magic that a magic charm holds, with its icon; requireCastingAnimation says whether casting
/// it plays the weapon controller's channelling motion.
/// </summary>
public class MagicEntity : ScriptableObject
{
    public bool requireCastingAnimation;
    public Sprite icon;
}
