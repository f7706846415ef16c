/*
 * Declares a status charm whose only own behavior is reporting itself as weaved.
 */
using UnityEngine;

public class Charm_IncreaseAllDamage : Charm_StatusInstance
{
    public override bool Weaved() { return true; }
}
