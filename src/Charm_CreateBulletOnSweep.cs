/*
 * Fires a projectile toward the aim point on a special attack swing, at most once per cooldown,
 * and the projectile applies a debuff to living units it hits. On enable, CreateBullet is
 * subscribed to the weapon controller's special swing event and the cooldown is filled, so the
 * first swing can fire. OnWeaponActivated records the active weapon, and a bullet spawns only
 * while a weapon is recorded. Damage scales with the owner's custom stat chosen by
 * effectElemental, while damageElementalType sets the bullet's own element.
 */
using static Loc;
using UnityEngine;

public class Charm_CreateBulletOnSweep : Charm_Basic
{
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damageValue;
        if (!showAllLevel)
        {
            // The displayed percentage comes from the same clamped table that CreateBullet uses
            // for damage.
            damageValue = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#");
        }
        else
        {
            damageValue = damagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[]
        {
            new KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
            new KeywordValue("ELEMENTAL", KeywordDatabase.GetEntity(this.effectElemental.ToString()).Name),
            new KeywordValue("PERCENT", damageValue, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new KeywordValue("TIME", this.cooldownTimer.time.ToString("0.#"))
        };
    }

    [Header("Bullet")]
    public string damageId = "Charm_IcicleVine";
    public EDamageElementalType damageElementalType;
    public float[] damagePercentByLevel = new float[] { 50f, 90f, 100f };
    public float defaultDamage = 10f;
    /// <summary>
    /// Chooses which custom stat the extra damage scales with, and which keyword name the
    /// description shows.
    /// </summary>
    public ECustomStat effectElemental = ECustomStat.PhysicalDamage;
    public GameObject bulletPrefab;
    public Timer cooldownTimer = new Timer(0.8f, false, false);

    private WeaponSimple applied;

    [Header("Debuff")]
    public CharacterDebuff debuffPrefab;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing += this.CreateBullet;
        }
        // A full ratio marks the cooldown as finished, so the first special swing after enabling
        // can fire at once.
        cooldownTimer.Ratio = 1;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing -= this.CreateBullet;
        }
        Remove();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The cooldown advances only while it is not ready, so a ready timer stays ready until a
        // swing uses it.
        if (!cooldownTimer.Check())
        {
            cooldownTimer.Update(Time.deltaTime);
        }
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);
        // Clearing first lets Apply record the newly activated weapon, since Apply never replaces
        // a weapon already recorded.
        Remove();
        Apply(weapon);
    }

    private void Apply(WeaponSimple weapon)
    {
        if (!weapon)
        {
            return;
        }

        if (!applied)
        {
            applied = weapon;
        }
    }

    private void Remove()
    {
        if (applied)
        {
            applied = null;
        }
    }


    private void CreateBullet(int swing)
    {
        if (applied && cooldownTimer.Check())
        {
            // Emptying the ratio starts the 0.8-second cooldown before the bullet spawns, so
            // further swings in that window fire nothing.
            cooldownTimer.Ratio = 0;
            var dir = WeaponController.aimedPositionClientside - NetworkAvatar.transform.position;
            // The bullet starts half a unit from the owner toward the aim point. Damage is
            // defaultDamage plus the stat times the level's percentage: with a stat of 20 at index
            // 1, that is 10 + 20 × 90 / 100 = 28.
            Bullet.Pool.Spawn(
                bulletPrefab,
                NetworkAvatar.transform.position + dir.normalized * 0.5f,
                true,
                EDamageFromType.None,
                damageId,
                defaultDamage + NetworkAvatar.GetCustomStat(effectElemental) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f),
                25,
                5f,
                NetworkAvatar,
                NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                0f,
                NetworkAvatar.transform.position,
                WeaponController.aimedPositionClientside,
                null,
                new System.Action<CombatBehaviour, DamageInstance, ProjectileBase>(this.InflictDebuff),
                0f,
                this.damageElementalType,
                true);
        }
    }

    private void InflictDebuff(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase @base)
    {
        // The debuff needs a prefab and a living owner, because the owner is passed as the
        // debuff's source.
        if (debuffPrefab && NetworkAvatar && !NetworkAvatar.IsDead)
        {
            var unitAvatar = behaviour as UnitAvatar;
            // Only a living UnitAvatar receives the debuff, and any other kind of combat behaviour
            // is skipped.
            if (unitAvatar != null && !unitAvatar.IsDead)
            {
                unitAvatar.ApplyDebuff(debuffPrefab, NetworkAvatar);
            }
        }
    }
}
