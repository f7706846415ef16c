/*
 * Declares a unit type with nothing added beyond what UnitAvatar provides.
 */
using Mirror;
using UnityEngine;

public class Unit_Striker_Shield : UnitAvatar
{

}
