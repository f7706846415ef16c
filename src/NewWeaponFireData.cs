using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One attack of a weapon or a unit, an asset: the projectile it creates (a melee hitbox or a
/// bullet prefab), the swing effect shown with it, and the push it gives its attacker.
/// </summary>
public class NewWeaponFireData : ScriptableObject
{
    public GameObject projectilePrefab;
    public GameObject swingFxPrefab;
    public int staggeringLevel;
    public float externalForcePower;
    /// <summary>The attacker moves this fast toward the aim for attackDashTime seconds.</summary>
    public float attackDashSpeed, attackDashTime;

    /// <summary>
    /// Creates the projectile at startPosition, turned toward targetPosition and aimed at the
    /// owner's hostile factions; onSpawned gets each projectile with its index, onAttack each of
    /// its hits. The damage is scaled by damageMultiplier and the stagger raised by
    /// additionalStaggeringLevel.
    /// </summary>
    public virtual void CreateAttack(EDamageFromType fromType, float damage, string damageId, bool useGlobalScale, CombatBehaviour owner,
        Vector3 startPosition, Vector3 targetPosition, float height = 0f, Action<int, ProjectileBase> onSpawned = null,
        List<CombatBehaviour> hitList = null, float scale = 1f, Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack = null,
        bool useGlobalRange = false, float rangeBonus = 0f, float damageMultiplier = 1f, int additionalStaggeringLevel = 0)
    {
        if (projectilePrefab == null)
        {
            return;
        }

        long targetFactionLayers = owner is UnitAvatar avatar ? avatar.GetHostileFactionLayers(fromType) : 0;
        ProjectileBase projectile = projectilePrefab.GetComponent<Bullet>()
            ? Bullet.Pool.Spawn(projectilePrefab, startPosition, useGlobalScale, fromType, damageId, damage * damageMultiplier, staggeringLevel + additionalStaggeringLevel,
                externalForcePower, owner, targetFactionLayers, height, startPosition, targetPosition, hitList, onAttack, rangeBonus)
            : MeleeCollision.Pool.Spawn(projectilePrefab, startPosition, useGlobalScale, fromType, damageId, damage * damageMultiplier, staggeringLevel + additionalStaggeringLevel,
                externalForcePower, owner, targetFactionLayers, height, startPosition, targetPosition, hitList, onAttack, rangeBonus);
        projectile.transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(targetPosition, startPosition));
        projectile.transform.localScale *= scale;
        onSpawned?.Invoke(0, projectile);
    }

    /// <summary>
    /// Shows the swing effect at position, turned by eulerAngles and scaled, following parent when
    /// one is given; showDecal asks for the swing's mark on the ground, and sortingIndex and
    /// centerY order its drawing, which the blank art does not draw.
    /// </summary>
    public void CreateSwingFx(bool showDecal, Transform parent, Vector3 position, Vector3 eulerAngles, float scale = 1f, int sortingIndex = -1, float centerY = 0f)
    {
        if (swingFxPrefab == null)
        {
            return;
        }

        SpriteFx fx = SpriteFx.Pool.Spawn(swingFxPrefab, position);
        fx.SetRotation(eulerAngles);
        fx.SetScale(new Vector3(scale, scale, 1f));
        if (parent)
        {
            fx.SetParent(parent);
        }
    }

    /// <summary>
    /// The extent of the projectile's collider when fired at angle: x across the attack, y along
    /// it (its collider's own x runs along the attack).
    /// </summary>
    public Vector2 GetProjectileSize(float angle = 0f)
    {
        if (projectilePrefab && projectilePrefab.TryGetComponent(out BoxCollider2D box))
        {
            return new Vector2(box.size.y, box.size.x);
        }
        if (projectilePrefab && projectilePrefab.TryGetComponent(out CircleCollider2D circle))
        {
            return Vector2.one * circle.radius * 2f;
        }
        return Vector2.zero;
    }

    /// <summary>How far the attacker's dash carries it: attackDashSpeed slowing to a stop over attackDashTime.</summary>
    public float CalculateAttackDashDistance()
    {
        return attackDashSpeed * attackDashTime * 0.5f;
    }

    /// <summary>Editor drawing of the attack's area at position; nothing is drawn in play.</summary>
    public void DrawGizmos(Vector3 position)
    {
    }
}
