/*
 * Instantiates a skill prefab, chosen directly or by its registered name, at a position with no
 * rotation. It runs the ActiveSkill's OnSpawn and then spawns it on the Mirror server. Despawn
 * calls the skill's own Despawn before destroying it on the server.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class ActiveSkillSpawner<T> where T : ActiveSkill
{
    private Dictionary<string, GameObject> prefabsByName = new Dictionary<string, GameObject>();


    /// <summary>
    /// Prefabs are keyed by their GameObject name, so two prefabs that share a name make Add throw,
    /// and Spawn by an unregistered name throws when the dictionary lookup fails.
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

    public T Spawn(string key, Vector3 pos)
    {
        return Spawn(prefabsByName[key], pos);
    }

    public T Spawn(GameObject key, Vector3 pos)
    {
        if (key == null)
        {
            Debug.LogError("키는 Null이 될 수 없습니다.");
            return null;
        }

        GameObject instance = GameObject.Instantiate(key, pos, Quaternion.identity);

        T poolableObject = instance.GetComponent<T>();
        poolableObject.OnSpawn();
        NetworkServer.Spawn(instance);
        return poolableObject;
    }

    public void Despawn(T pooled)
    {
        pooled.Despawn();
        NetworkServer.Destroy(pooled.gameObject);
    }
}
