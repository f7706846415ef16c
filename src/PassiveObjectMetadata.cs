using UnityEngine;

/// <summary>
/// What the talent panel shows of a passive's perk prefab: its icon and the text of its effect.
/// </summary>
public class PassiveObjectMetadata : MonoBehaviour
{
    public Sprite icon;
    public LocalizedString effect = new LocalizedString();

    public string GetEffectString()
    {
        return effect.ToString();
    }
}
