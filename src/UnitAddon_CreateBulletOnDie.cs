using UnityEngine;

/// <summary>
/// A dynamite tied to a unit (the DYNAMITE battle disturbance): when the unit dies, the server
/// fires fireData from where it fell, hitting everyone around it.
/// </summary>
public class UnitAddon_CreateBulletOnDie : MonoBehaviour
{
    public NewWeaponFireData fireData;
    public float damage = 10f;
    private UnitAvatar unit;

    public void Initialize(UnitAvatar unit)
    {
        this.unit = unit;
        unit.OnDie += OnUnitDie;
    }

    private void OnUnitDie(DamageInstance diedFrom)
    {
        unit.OnDie -= OnUnitDie;
        if (unit.isServer && fireData)
        {
            fireData.CreateAttack(EDamageFromType.Trap, damage, "Dynamite", false, unit, unit.transform.position, unit.transform.position);
        }
    }
}
