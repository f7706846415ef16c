/*
 * Fires a fire projectile from an enemy hit by a "FURY" special attack, at most once per short
 * cooldown. A qualifying hit spawns the projectile and clears isAvailable. OnUpdate sets it again
 * when cooldownTimer completes, so one swing hitting many targets yields one flame per 0.32
 * seconds.
 */
using Cysharp.Threading.Tasks;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlamePlantRoot : Charm_StatusInstance
{
    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The cooldown only runs after a flame has been fired.
        if (isAvailable.IsFalse())
        {
            if (cooldownTimer.Update(Time.deltaTime))
            {
                isAvailable = true;
            }
        }
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset,
        bool showAllLevel, bool ignoreAvatarStatus)
    {
        // Builds the signed FIREDAMAGE percent tooltip, or a lowest→maxLevel range.
        string ratio;
        if (!showAllLevel)
        {
            var value = fireDamageRatioByLevel.SafeRandomAccess(LevelToIdx(level));
            ratio = value.ToString("+0;-#");
        }
        else
        {
            var minValue = fireDamageRatioByLevel.SafeRandomAccess(0);
            var maxValue = fireDamageRatioByLevel.SafeRandomAccess(maxLevel);
            ratio = minValue.ToString("+0;-#") + "→" + maxValue.ToString();
        }

        return new[]
        {
            new Loc.KeywordValue("FIREDAMAGE", ratio, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    #region Buff

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // Subscribes to special attack hits. OnDisabledEffect removes the same handler.
        this.WeaponController.OnSpecialAttack += CreateFlame;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        this.WeaponController.OnSpecialAttack -= CreateFlame;
    }

    private void CreateFlame(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase projectile)
    {
        if (!NetworkAvatar || NetworkAvatar.IsDead)
        {
            return;
        }

        if (!isAvailable)
        {
            return;
        }

        // Only swings with the FURY ID fire a flame. Other hits leave availability unchanged.
        if (projectile.swingId == "FURY")
        {
            Debug.Log("FURY and Flame Plant Root");
                
            // The percent becomes a fraction: 100 gives 1.0 × FireDamage. The projectile spawns at
            // the hit target and is aimed from the avatar toward the aim position.
            var ratio = fireDamageRatioByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;
            var damage = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage) * ratio;
            Bullet.Pool.Spawn(bulletPrefab, (Vector2)behaviour.transform.position, true, EDamageFromType.None, damageId,
                damage, 0, 0f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                NetworkAvatar.TopdownActor.CenterYPos, NetworkAvatar.transform.position,
                WeaponController.aimedPositionClientside, null, null, elementalType: EDamageElementalType.Fire);
            
            // Further hits are ignored until the cooldown ends.
            isAvailable = false;
        }
    }

    #endregion

    #region Flag

    [Header("Flame Plant Root")]
    public string damageId = "Charm_FlamePlantRoot";
    public int[] fireDamageRatioByLevel = new[] { 50, 100, 160 };
    

    #endregion

    #region Resources

    public GameObject bulletPrefab;
    #endregion

    
    
    private Timer cooldownTimer = new Timer(0.32f);
    private bool isAvailable = true;
}
