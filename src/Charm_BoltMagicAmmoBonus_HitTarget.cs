/*
 * Declares no members beyond what Charm_Basic provides.
 */
using UnityEngine;

public class Charm_BoltMagicAmmoBonus_HitTarget : Charm_Basic
{
}
