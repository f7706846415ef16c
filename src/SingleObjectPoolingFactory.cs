using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of one prefab's instances. Initialize makes the prefab's poolSize instances up front,
/// Spawn reuses an inactive one (one that ObjectPoolable.Despawn turned off) or makes a new one
/// when all are in use, and Clear destroys every instance.
/// </summary>
public class SingleObjectPoolingFactory<T> where T : ObjectPoolable
{
    private readonly List<T> instances = new List<T>();
    private Transform parent;
    private T prefab;

    /// <summary>
    /// A null prefab (a missing Resources path) leaves the pool empty; Spawn then logs an error.
    /// </summary>
    public void Initialize(Transform parent, GameObject poolablePrefab)
    {
        Clear();
        this.parent = parent;
        prefab = poolablePrefab ? poolablePrefab.GetComponent<T>() : null;
        if (prefab == null) return;

        for (int i = 0; i < prefab.poolSize; i++)
        {
            Create(Vector3.zero).gameObject.SetActive(false);
        }
    }

    public T Spawn(Vector3 position)
    {
        if (prefab == null)
        {
            Debug.LogError($"{typeof(T).Name} pool has no prefab.");
            return null;
        }

        // Instances destroyed elsewhere (with a parent they were attached to) are dropped.
        instances.RemoveAll(pooled => !pooled);
        T instance = instances.Find(pooled => !pooled.gameObject.activeSelf) ?? Create(position);

        instance.transform.position = position;
        instance.GameObjectSetActive(true);
        instance.OnSpawn();
        return instance;
    }

    public void Clear()
    {
        foreach (T instance in instances)
        {
            if (instance) Object.Destroy(instance.gameObject);
        }
        instances.Clear();
    }

    private T Create(Vector3 position)
    {
        T instance = Object.Instantiate(prefab, position, Quaternion.identity, parent);
        instances.Add(instance);
        return instance;
    }
}
