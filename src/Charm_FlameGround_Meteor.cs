/*
 * Drops timed fire projectiles on enemies near the aim point and burns the units they hit.
 * OnUpdate alternates two phases. While unavailable, the cooldown timer runs, adjusted by a stat
 * gathered from attacks. Once available, the search timer runs and then starts a coroutine that
 * spawns one projectile per level count, at short intervals. The attack, dash attack and special
 * attack animation handlers only store that stat in addCooldown, and the next cooldown-phase
 * update consumes it. Nothing advances while the avatar is dead or out of battle, so both timers
 * pause then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using static Loc;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;

public class Charm_FlameGround_Meteor : Charm_Basic
{
    /// <summary>
    /// Tooltip keywords: TIME is the cooldown timer's length with one decimal place, DAMAGE is the
    /// fire damage percent and COUNT is the shot count. Each shows a lowest→maxLevel range when all
    /// levels are requested.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset,
        bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damage;
        if (!showAllLevel)
        {
            var value = damagesByLevel.SafeRandomAccess(LevelToIdx(level));
            damage = value.ToString();
        }
        else
        {
            var minValue = damagesByLevel.SafeRandomAccess(0);
            var maxValue = damagesByLevel.SafeRandomAccess(maxLevel);
            damage = minValue.ToString() + "→" + maxValue.ToString();
        }

        string count;
        if (!showAllLevel)
        {
            var value = countByLevel.SafeRandomAccess(LevelToIdx(level));
            count = value.ToString();
        }
        else
        {
            var minValue = countByLevel.SafeRandomAccess(0);
            var maxValue = countByLevel.SafeRandomAccess(maxLevel);
            count = minValue.ToString() + "→" + maxValue.ToString();
        }

        return new[]
        {
            new Loc.KeywordValue("TIME", cooldownTimer.time.ToString("0.#")),
            new Loc.KeywordValue("DAMAGE", damage, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("COUNT", count, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
            WeaponController.OnBeginDashAttackAnimation += OnBeginDashAttackAnimation;
            WeaponController.OnBeginSpecialAttackAnimation += OnBeginSpecialAttackAnimation;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (WeaponController)
        {
            WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
            WeaponController.OnBeginDashAttackAnimation -= OnBeginDashAttackAnimation;
            WeaponController.OnBeginSpecialAttackAnimation -= OnBeginSpecialAttackAnimation;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Returning here freezes both the cooldown and search phases until the avatar is alive and
        // in battle again.
        if (NetworkAvatar.IsDead ||
            !NetworkAvatar.IsInBattle)
        {
            return;
        }

        if (!isAvailable)
        {
            // The stored stat is passed to AddTimer once, divided by 10, and then cleared. A stat
            // of 5 passes 0.5.
            if (addCooldown > 0)
            {
                Debug.Log("Add Cooldown: " + addCooldown);
                cooldownTimer.AddTimer(addCooldown / 10f);
                addCooldown = 0;
            }

            if (cooldownTimer.Update(Time.deltaTime))
            {
                isAvailable = true;
            }
        }
        else
        {
            // isAvailable is cleared before spawning, so the next frame goes back to the cooldown
            // phase while the coroutine keeps firing.
            if (searchTimer.Update(Time.deltaTime))
            {
                isAvailable = false;
                Meteor(countByLevel.SafeRandomAccess(CurrentLevelToIdx()));
            }
        }
    }

    #region Search

    /// <summary>
    /// Collects creatures within 8 units of aimPosition that exist, are alive, are active, can be
    /// targeted, have a YPos of 5 or less, are not this avatar and belong to a faction the avatar
    /// can attack. Returns an empty list when none match.
    /// </summary>
    private List<UnitAvatar> SearchTarget(Vector3 aimPosition)
    {
        List<UnitAvatar> result = new List<UnitAvatar>();
        foreach (var creature in CombatManager.Instance.AllCreatures)
        {
            if (!creature ||
                creature.IsDead ||
                creature == NetworkAvatar ||
                creature.canBeTarget.IsFalse() ||
                creature.TopdownActor.YPos > 5f ||
                creature.gameObject.activeSelf == false)
            {
                continue;
            }

            // 적대 factionLayer인지 확인
            if (!CombatManager.ContainsAttackableFaction(creature.GetHostileFactionLayers(EDamageFromType.None),
                    NetworkAvatar.faction))
            {
                continue;
            }

            // 검색 범위 내에 있는지 확인
            if (Vector3.Distance(creature.transform.position, aimPosition) > 8f)
            {
                continue;
            }

            result.Add(creature);
        }

        return result;
    }
    #endregion

    #region Meteor

    private void Meteor(int fireCount)
    {
        StartCoroutine(MeteorCoroutine(fireCount));
    }

    private System.Collections.IEnumerator MeteorCoroutine(int fireCount)
    {
        // Each shot searches again at the current aim position. Removing the chosen target only
        // affects that shot's list, so a later shot can pick the same creature.
        for (int i = 0; i < fireCount; i++)
        {
            // 타겟 찾기
            var list = SearchTarget(WeaponController.aimedPositionClientside);
            Vector2 fireCenterPos;
            if (list.Count > 0)
            {
                var rIdx = UnityEngine.Random.Range(0, list.Count);
                fireCenterPos = list[rIdx].transform.position;
                list.RemoveAt(rIdx);
            }
            else
            {
                // With no target in range, the shot lands on a random point within 4 units of the
                // avatar.
                fireCenterPos = (Vector2)NetworkAvatar.transform.position + UnityEngine.Random.insideUnitCircle * 4;
            }

            // 발사될 위치 계산
            var sign = UnityEngine.Random.Range(0, 2) == 0 ? 2f : -2f;

            // 불 생성
            var damage = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage) *
                         (damagesByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f);
            // The projectile starts 2 units to the left or right of the center, chosen at random,
            // and heads for the center. Damage is the FireDamage stat times the level percent: 40%
            // of 50 gives 20. HandleAttack is passed as the hit callback.
            Bullet.Pool.Spawn(bulletPrefab, fireCenterPos, true, EDamageFromType.None, damageId, damage,
                25, 3f, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), 4.5f,
                fireCenterPos + new Vector2(sign, 0f),
                fireCenterPos, null, HandleAttack, elementalType: EDamageElementalType.Fire);

            // Shots are 0.2 seconds apart, so a count of 2 lands its second shot 0.2 seconds after
            // the first.
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// On a hit against a unit, applies the burn debuff, owned by this avatar, unless the damage
    /// instance ignores debuffs.
    /// </summary>
    private void HandleAttack(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase @base)
    {
        if (behaviour is UnitAvatar unit)
        {
            if (!instance.ignoreDebuff)
            {
                unit.ApplyDebuff(debuffPrefab, NetworkAvatar);
            }
        }
    }

    #endregion

    #region Buffs

    /// <summary>
    /// Stores a positive stat value and overwrites any earlier one rather than adding to it. A
    /// value stored during the search phase waits for the next cooldown phase.
    /// </summary>
    private void OnBeginSpecialAttackAnimation(int obj)
    {
        if (NetworkAvatar && !NetworkAvatar.IsDead)
        {
            var customcooldown = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
            if (customcooldown > 0)
            {
                addCooldown = customcooldown;
            }
        }
    }

    /// <summary>
    /// Same stat capture as the special attack handler, for dash attacks.
    /// </summary>
    private void OnBeginDashAttackAnimation()
    {
        if (NetworkAvatar && !NetworkAvatar.IsDead)
        {
            var customcooldown = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
            if (customcooldown > 0)
            {
                addCooldown = customcooldown;
            }
        }
    }

    /// <summary>
    /// Same stat capture as the special attack handler, for normal attacks.
    /// </summary>
    private void OnBeginAttackAnimation(int obj)
    {
        if (NetworkAvatar && !NetworkAvatar.IsDead)
        {
            var customcooldown = NetworkAvatar.GetCustomStatUnsafe("REDSNAKEEYEATKCOOLDOWNBONUS");
            if (customcooldown > 0)
            {
                addCooldown = customcooldown;
            }
        }
    }
    #endregion

    #region Resources

    public GameObject bulletPrefab;
    /// <summary>
    /// Starts false, so the first meteor waits for a full cooldown.
    /// </summary>
    public bool isAvailable = false;
    public CharacterDebuff_Burn debuffPrefab;

    #endregion

    #region strings

    public string damageId = "Charm_Meteor";
    public int[] damagesByLevel = new[] { 20, 40, 60 };
    /// <summary>
    /// Shots per volley for each level index.
    /// </summary>
    public int[] countByLevel = new[] { 1, 1, 1, 1, 2 };
    private int addCooldown = 0;
    
    #endregion

    #region cooldown

    /// <summary>
    /// After firing, a 7 second cooldown runs, then a 0.75 second search delay before the next
    /// volley.
    /// </summary>
    public Timer cooldownTimer = new Timer(7f);
    public Timer searchTimer = new Timer(0.75f);

    #endregion
}
