using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Base of the network-spawned attack objects (bullets, melee hitboxes). ProjectileSpawner fills
/// the spawn values and calls OnSpawn; the attack events run for each unit the projectile hits.
/// Despawn takes it off the server once; DestroySelf is the projectile ending by itself.
/// The server hits what its colliders overlap (TryAttackOverlapped): each combat behaviour once,
/// and once among the projectiles sharing sharedTargets, never its owner.
/// </summary>
public abstract class ProjectileBase : NetworkBehaviour
{
    [NonSerialized] public bool useGlobalScale, createAttackFx;
    [NonSerialized] public EDamageFromType fromType;
    [NonSerialized] public string damageId;
    [NonSerialized] public float damage, externalForcePower, height, rangeBonus;
    [NonSerialized] public int staggeringLevel;
    [NonSerialized] public CombatBehaviour owner;
    [NonSerialized] public long targetFactionLayers;
    [NonSerialized] public Vector2 startPosition, targetPosition;
    /// <summary>Units already hit, shared between projectiles that may hit each unit once.</summary>
    [NonSerialized] public List<CombatBehaviour> sharedTargets;
    /// <summary>What this flight never hits (the prop it starts inside), emptied when it ends.</summary>
    public readonly List<CombatBehaviour> ignored = new List<CombatBehaviour>();
    [NonSerialized] public EDamageElementalType elementalType;

    [NonSerialized] public float additionalDamage, additionalDamagePercent, additionalCriticalChancePercent, additionalCriticalDamageRate;
    [NonSerialized] public string swingId;
    [NonSerialized] public float swingMultiplier = 1f;

    protected Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;

    public bool IsSpawned { get; private set; }

    private readonly List<CombatBehaviour> hitTargets = new List<CombatBehaviour>();
    private readonly Collider2D[] overlapped = new Collider2D[32];

    public void AddAttackEvent(Action<CombatBehaviour, DamageInstance, ProjectileBase> attackEvent)
    {
        onAttack += attackEvent;
    }

    public virtual void OnSpawn()
    {
        IsSpawned = true;
        hitTargets.Clear();
    }

    public virtual void OnDespawn()
    {
        IsSpawned = false;
        onAttack = null;
        ignored.Clear();
    }

    public void Despawn()
    {
        if (!IsSpawned) return;
        OnDespawn();
        NetworkServer.Destroy(gameObject);
    }

    /// <summary>
    /// Hits every new combat behaviour (a hitbox's or the collider's own) that this object's
    /// colliders overlap; returns how many hits landed.
    /// </summary>
    protected int TryAttackOverlapped()
    {
        int landed = 0;
        foreach (Collider2D own in GetComponentsInChildren<Collider2D>())
        {
            int count = own.OverlapCollider(new ContactFilter2D { useTriggers = true }, overlapped);
            for (int i = 0; i < count && IsSpawned; i++)
            {
                Hitbox hitbox = overlapped[i].GetComponent<Hitbox>();
                CombatBehaviour target = hitbox ? hitbox.GetCombatBehaviour() : overlapped[i].GetComponent<CombatBehaviour>();
                if (target && Attack(target, overlapped[i].transform.position) == EApplyDamageResult.Success)
                {
                    landed++;
                }
            }
        }
        return landed;
    }

    /// <summary>
    /// The hit on target: the damage raised by additionalDamagePercent plus additionalDamage, with
    /// the owner's critical chance and damage and this projectile's, pushed away from where the
    /// projectile started. A landed hit raises the attack events.
    /// </summary>
    private EApplyDamageResult Attack(CombatBehaviour target, Vector2 point)
    {
        if (target == owner || hitTargets.Contains(target) || ignored.Contains(target) || (sharedTargets != null && sharedTargets.Contains(target)))
        {
            return EApplyDamageResult.Fail;
        }
        hitTargets.Add(target);

        float amount = damage * swingMultiplier * (100f + additionalDamagePercent) / 100f + additionalDamage;
        Vector2 direction = targetPosition != startPosition ? (targetPosition - startPosition).normalized : (point - startPosition).normalized;
        DamageInstance instance = DamageInstance.GetDamage(owner, damageId, point, targetFactionLayers, amount,
            this is Bullet ? EDamageType.Projectile : EDamageType.Normal, fromType, direction, staggeringLevel, externalForcePower);
        instance.elementalType = elementalType;
        instance.damageObject = this;
        UnitAvatar avatar = owner as UnitAvatar;
        // The Critical stat counts hundredths of a percent (a flame-ground kill adds 100 for 1 %).
        instance.criticalChancePercent = (avatar ? avatar.GetCustomStat(ECustomStat.Critical) / 100f : 0f) + additionalCriticalChancePercent;
        instance.criticalDamageRate = (avatar ? avatar.GetCustomStat(ECustomStat.CriticalDamageBonus) : 0) + additionalCriticalDamageRate;

        EApplyDamageResult result = target.ApplyDamage(instance);
        if (result == EApplyDamageResult.Success)
        {
            sharedTargets?.Add(target);
            onAttack?.Invoke(target, instance, this);
        }
        return result;
    }

    /// <summary>
    /// The base has no ending of its own (no end visuals), so it despawns.
    /// </summary>
    public virtual void DestroySelf()
    {
        Despawn();
    }

    /// <summary>
    /// The same, called by units ending their swings: immediately when the attack is cut short;
    /// the base ends the same way either way.
    /// </summary>
    public virtual void DestroySelf(bool immediately)
    {
        DestroySelf();
    }
}
