using UnityEngine;

/// <summary>
/// A bolt magic. Fire shoots its shots from the skill's place toward a point, fanned spreadAngle
/// degrees apart, each dealing the caster's damageStat times the shot's damage ratio, raised by
/// its MagicDamageBonus percent, as elementalType damage and each handed to OnCreateProjectile;
/// the skill ends once it has fired.
/// A bolt is one shot at full damage unless SetMultiShot changes it after the spawn.
/// </summary>
public class ActiveSkill_Bolt : ActiveSkill
{
    public GameObject bulletPrefab;
    public string damageId = "Magic_Bolt";
    public ECustomStat damageStat = ECustomStat.FireDamage;
    public EDamageElementalType elementalType = EDamageElementalType.Fire;
    public float spreadAngle = 10f;

    private int shotCount;
    private float shotDamageRatio;

    public override void OnSpawn()
    {
        SetMultiShot(1, 1f);
    }

    public override void Despawn()
    {
    }

    public void SetMultiShot(int count, float damageRatio)
    {
        shotCount = count;
        shotDamageRatio = damageRatio;
    }

    public void Fire(UnitAvatar caster, Vector2 targetPosition)
    {
        Vector2 from = transform.position;
        float damage = caster.GetCustomStat(damageStat) * shotDamageRatio * (100f + caster.GetCustomStat(ECustomStat.MagicDamageBonus)) / 100f;
        for (int i = 0; i < shotCount; i++)
        {
            Vector2 to = from + (Vector2)(Quaternion.Euler(0f, 0f, (i - (shotCount - 1) / 2f) * spreadAngle) * (targetPosition - from));
            Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, from, true, EDamageFromType.Magic, damageId, damage, 0, 0f, caster,
                caster.GetHostileFactionLayers(EDamageFromType.Magic), 0.45f, from, to, elementalType: elementalType);
            OnCreateProjectile?.Invoke(bullet);
        }
        Pool.Despawn(this);
    }
}
