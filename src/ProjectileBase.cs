using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Base of the network-spawned attack objects (bullets, melee hitboxes). ProjectileSpawner fills
/// the spawn values and calls OnSpawn; the attack events run for each unit the projectile hits.
/// Despawn takes it off the server once; DestroySelf is the projectile ending by itself.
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
    [NonSerialized] public EDamageElementalType elementalType;

    [NonSerialized] public float additionalDamage, additionalDamagePercent, additionalCriticalChancePercent, additionalCriticalDamageRate;
    [NonSerialized] public string swingId;
    [NonSerialized] public float swingMultiplier = 1f;

    protected Action<CombatBehaviour, DamageInstance, ProjectileBase> onAttack;

    public bool IsSpawned { get; private set; }

    public void AddAttackEvent(Action<CombatBehaviour, DamageInstance, ProjectileBase> attackEvent)
    {
        onAttack += attackEvent;
    }

    public virtual void OnSpawn()
    {
        IsSpawned = true;
    }

    public virtual void OnDespawn()
    {
        IsSpawned = false;
        onAttack = null;
    }

    public void Despawn()
    {
        if (!IsSpawned) return;
        OnDespawn();
        NetworkServer.Destroy(gameObject);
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
