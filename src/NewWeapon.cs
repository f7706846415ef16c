using System;
using UnityEngine;

/// <summary>
/// A weapon held by a WeaponControllerSimple (Owner) that fires on its own animation's events:
/// Fire(fireId) fires its fire data from the owner's swing point toward the aim, with the owner's
/// standard damage raised by its WeaponDamageBonus percent, and raises onFire.
/// </summary>
public class NewWeapon : MonoBehaviour
{
    public WeaponControllerSimple Owner;
    public NewWeaponFireData[] fireData = new NewWeaponFireData[0];
    public Action<int> onFire;

    public void Fire(int fireId)
    {
        if (fireId >= 0 && fireId < fireData.Length && fireData[fireId] && Owner)
        {
            UnitAvatar avatar = Owner.unitAvatar;
            Vector3 position = Owner.shoulder.swingPoint.position;
            fireData[fireId].CreateAttack(EDamageFromType.DirectAttack, avatar.RequestWeaponDamage(), "BasicAttack", true, avatar,
                position, position + Owner.attackDirection);
        }
        onFire?.Invoke(fireId);
    }
}
