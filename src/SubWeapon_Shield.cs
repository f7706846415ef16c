/*
 * A SubWeapon subtype that adds no members of its own.
 */
using UnityEngine;
using Mirror;

public class SubWeapon_Shield : SubWeapon
{

}
