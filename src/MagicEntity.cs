using UnityEngine;

/// <summary>
/// A magic that a magic charm holds, with its icon, its skill prefab (from the "Magic" resources)
/// and the schools it belongs to, the first being its major one; requireCastingAnimation says
/// whether casting it plays the weapon controller's channelling motion.
/// </summary>
public class MagicEntity : ScriptableObject
{
    public bool requireCastingAnimation;
    public Sprite icon;
    public GameObject magicPrefab;
    public EMagicClass[] classes;

    public EMagicClass GetMajorClass()
    {
        return classes[0];
    }
}
