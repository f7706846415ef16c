using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of several prefabs' instances, one list per prefab. Spawn takes a prefab or its name;
/// a missing name, a null prefab or a prefab without T gives the default key's prefab instead
/// (so callers that chain on the result still get an instance), or null with an error when there
/// is no default. Inactive instances (turned off by ObjectPoolable.Despawn) are reused, new ones
/// made when all are in use, and Clear destroys them all.
/// </summary>
public class ObjectPoolingFactory<T> where T : ObjectPoolable
{
    private readonly Dictionary<string, GameObject> prefabsByKey = new Dictionary<string, GameObject>();
    private readonly Dictionary<GameObject, List<T>> instancesByPrefab = new Dictionary<GameObject, List<T>>();
    private Transform parent;
    private string defaultKey;

    /// <summary>
    /// Prefabs are keyed by name; each gets its poolSize instances up front.
    /// </summary>
    public void Initialize(Transform parent, GameObject[] poolablePrefabs, string defaultKey)
    {
        Clear();
        this.parent = parent;
        this.defaultKey = defaultKey;
        foreach (GameObject prefab in poolablePrefabs)
        {
            prefabsByKey.Add(prefab.name, prefab);
            T poolable = prefab.GetComponent<T>();
            for (int i = 0; poolable && i < poolable.poolSize; i++)
            {
                Create(prefab, Vector3.zero).gameObject.SetActive(false);
            }
        }
    }

    public T Spawn(string key, Vector3 position)
    {
        GameObject prefab = null;
        if (key != null) prefabsByKey.TryGetValue(key, out prefab);
        return Spawn(prefab, position);
    }

    /// <param name="owner">The object the effect belongs to (its player, for multiplayer
    /// transparency); it does not parent the effect.</param>
    public T Spawn(GameObject prefab, Vector3 position, GameObject owner = null)
    {
        if (prefab == null || prefab.GetComponent<T>() == null)
        {
            if (string.IsNullOrEmpty(defaultKey) || !prefabsByKey.TryGetValue(defaultKey, out prefab))
            {
                Debug.LogError($"{typeof(T).Name}: no prefab to spawn and no default.");
                return null;
            }
        }

        T instance = null;
        if (instancesByPrefab.TryGetValue(prefab, out List<T> instances))
        {
            // Instances destroyed elsewhere (with a parent they were attached to) are dropped.
            instances.RemoveAll(pooled => !pooled);
            instance = instances.Find(pooled => !pooled.gameObject.activeSelf);
        }
        instance ??= Create(prefab, position);

        instance.transform.position = position;
        instance.GameObjectSetActive(true);
        instance.OnSpawn();
        return instance;
    }

    public void Clear()
    {
        foreach (List<T> instances in instancesByPrefab.Values)
        {
            foreach (T instance in instances)
            {
                if (instance) Object.Destroy(instance.gameObject);
            }
        }
        instancesByPrefab.Clear();
        prefabsByKey.Clear();
    }

    private T Create(GameObject prefab, Vector3 position)
    {
        T instance = Object.Instantiate(prefab, position, Quaternion.identity, parent).GetComponent<T>();
        if (!instancesByPrefab.TryGetValue(prefab, out List<T> instances))
        {
            instancesByPrefab[prefab] = instances = new List<T>();
        }
        instances.Add(instance);
        return instance;
    }
}
