using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Instantiates a projectile prefab at a position with no rotation, gives it its attack values,
/// runs its OnSpawn and spawns it on the Mirror server. The prefabs given to Initialize are also
/// found by name, for clients that show a bullet's hit or end by its name.
/// </summary>
public class ProjectileSpawner<T> where T : ProjectileBase
{
    private Dictionary<string, GameObject> prefabsByName = new Dictionary<string, GameObject>();

    /// <summary>
    /// Prefabs are keyed by their GameObject name, so two prefabs that share a name make Add throw.
    /// </summary>
    public void Initialize(IEnumerable<GameObject> poolablePrefabs)
    {
        Clear();
        foreach (var prefab in poolablePrefabs)
        {
            prefabsByName.Add(prefab.name, prefab);
        }
    }

    public void Clear()
    {
        prefabsByName.Clear();
    }

    /// <summary>
    /// The T of the prefab registered under name, null when there is none.
    /// </summary>
    public T GetPrefab(string name)
    {
        return name != null && prefabsByName.TryGetValue(name, out GameObject prefab) ? prefab.GetComponent<T>() : null;
    }

    public T Spawn(GameObject prefab, Vector3 position, bool useGlobalScale, EDamageFromType damageFromType, string damageId,
        float damage, int staggeringLevel, float externalForcePower, CombatBehaviour owner, long targetFactionLayers,
        float height = 0f, Vector2 startPosition = default, Vector2 targetPosition = default, List<CombatBehaviour> sharedTargets = null,
        Action<CombatBehaviour, DamageInstance, ProjectileBase> onTriggerEnter2D = null, float rangeBonus = 0f,
        EDamageElementalType elementalType = EDamageElementalType.Physical, bool createAttackFx = true)
    {
        if (prefab == null)
        {
            Debug.LogError("키는 Null이 될 수 없습니다.");
            return null;
        }

        GameObject instance = GameObject.Instantiate(prefab, position, Quaternion.identity);
        T projectile = instance.GetComponent<T>();
        projectile.useGlobalScale = useGlobalScale;
        projectile.fromType = damageFromType;
        projectile.damageId = damageId;
        projectile.damage = damage;
        projectile.staggeringLevel = staggeringLevel;
        projectile.externalForcePower = externalForcePower;
        projectile.owner = owner;
        projectile.targetFactionLayers = targetFactionLayers;
        projectile.height = height;
        projectile.startPosition = startPosition;
        projectile.targetPosition = targetPosition;
        projectile.sharedTargets = sharedTargets;
        projectile.rangeBonus = rangeBonus;
        projectile.elementalType = elementalType;
        projectile.createAttackFx = createAttackFx;
        if (onTriggerEnter2D != null) projectile.AddAttackEvent(onTriggerEnter2D);

        projectile.OnSpawn();
        NetworkServer.Spawn(instance);
        return projectile;
    }
}
