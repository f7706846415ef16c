/*
 * Holds fire data and a default damage of 100 for a wielded item.
 */
using Mirror;
using UnityEngine;

public class ThrowingWeapon : WieldingItem
{
    public NewWeaponFireData fireData;
    public int damage = 100;
}
