/*
 * Declares no members beyond what Charm_Basic provides.
 */
using UnityEngine;

public class Charm_BoltMagicAmmoBonus : Charm_Basic
{
}
