using UnityEngine;

/// <summary>
/// The collider that attacks hit: it names the combat behaviour (a unit or prop) that takes the
/// hit, which may sit on another object than the collider (a costume's hitbox belongs to its
/// wearer, which sets itself here).
/// </summary>
public class Hitbox : MonoBehaviour
{
    public CombatBehaviour combatBehaviour;

    public CombatBehaviour GetCombatBehaviour(int idx = 0)
    {
        return combatBehaviour;
    }
}
