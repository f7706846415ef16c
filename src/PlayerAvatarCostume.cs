using TMPro;
using UnityEngine;

/// <summary>
/// A costume skin's body: the prefab PlayerAvatar puts under its body when the skin changes. It
/// carries what the avatar takes over from it (face chip, move effect, body scale for the weapon's
/// shoulder, stencil colour, movement collider radius) and the water reflection, which the avatar
/// moves beside its body, and the hitbox that attacks on the wearer hit. Equip writes the wearer's name on the costume's name tag; Unequip
/// removes the costume and its reflection.
/// </summary>
public class PlayerAvatarCostume : MonoBehaviour
{
    public Sprite miniFaceChip;
    public GameObject moveFxPrefab;
    public float bodyScale = 1f;
    public SpriteRenderer stencilSolid;
    public float movementColliderRadius = 0.2f;
    public Transform waterReflectionObject;
    public TMP_Text nameTag;
    public Hitbox hitbox;

    public void Equip(UnitAvatar wearer, bool isServer)
    {
        if (nameTag) nameTag.text = wearer.Name;
    }

    public void Unequip(bool isServer)
    {
        if (waterReflectionObject) Destroy(waterReflectionObject.gameObject);
        Destroy(gameObject);
    }
}
