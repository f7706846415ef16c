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
    /// owner's hostile factions; onCreated gets each projectile with its index.
    /// </summary>
    public virtual void CreateAttack(EDamageFromType fromType, float damage, string damageId, bool useGlobalScale, CombatBehaviour owner,
        Vector3 startPosition, Vector3 targetPosition, float height = 0f, Action<int, ProjectileBase> onCreated = null,
        List<CombatBehaviour> sharedTargets = null, float scale = 1f)
    {
        if (projectilePrefab == null)
        {
            return;
        }

        long targetFactionLayers = owner is UnitAvatar avatar ? avatar.GetHostileFactionLayers(fromType) : 0;
        ProjectileBase projectile = projectilePrefab.GetComponent<Bullet>()
            ? Bullet.Pool.Spawn(projectilePrefab, startPosition, useGlobalScale, fromType, damageId, damage, staggeringLevel, externalForcePower,
                owner, targetFactionLayers, height, startPosition, targetPosition, sharedTargets)
            : MeleeCollision.Pool.Spawn(projectilePrefab, startPosition, useGlobalScale, fromType, damageId, damage, staggeringLevel, externalForcePower,
                owner, targetFactionLayers, height, startPosition, targetPosition, sharedTargets);
        projectile.transform.eulerAngles = new Vector3(0f, 0f, BratavexUtility.GetAngle(targetPosition, startPosition));
        projectile.transform.localScale *= scale;
        onCreated?.Invoke(0, projectile);
    }

    /// <summary>
    /// Shows the swing effect at position, turned by eulerAngles, mirrored vertically when flip,
    /// following parent when one is given.
    /// </summary>
    public void CreateSwingFx(bool flip, Transform parent, Vector3 position, Vector3 eulerAngles, float scale)
    {
        if (swingFxPrefab == null)
        {
            return;
        }

        SpriteFx fx = SpriteFx.Pool.Spawn(swingFxPrefab, position);
        fx.SetRotation(eulerAngles);
        fx.SetScale(new Vector3(scale, flip ? -scale : scale, 1f));
        if (parent)
        {
            fx.SetParent(parent);
        }
    }
}
