using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UIManager.Pool: the pooled world-space UI pieces (damage numbers, speech bubbles, warnings,
/// progress bars). Spawn&lt;T&gt; takes the first prefab carrying T, reuses one of its inactive
/// instances or makes one under the UI root, places it and calls its OnSpawn.
/// </summary>
public class UIObjectPool
{
    private readonly GameObject[] prefabs;
    private readonly Transform parent;
    private readonly List<ObjectPoolable> instances = new List<ObjectPoolable>();

    public UIObjectPool(GameObject[] prefabs, Transform parent)
    {
        this.prefabs = prefabs ?? new GameObject[0];
        this.parent = parent;
    }

    public T Spawn<T>(Vector3 position) where T : ObjectPoolable
    {
        instances.RemoveAll(pooled => !pooled);
        T instance = (T)instances.Find(pooled => pooled is T && !pooled.gameObject.activeSelf);
        if (instance == null)
        {
            GameObject prefab = System.Array.Find(prefabs, p => p && p.GetComponent<T>());
            if (prefab == null)
            {
                Debug.LogError($"UIManager.Pool: no prefab with {typeof(T).Name}.");
                return null;
            }
            instance = Object.Instantiate(prefab, position, Quaternion.identity, parent).GetComponent<T>();
            instances.Add(instance);
        }
        instance.transform.position = position;
        instance.GameObjectSetActive(true);
        instance.OnSpawn();
        return instance;
    }
}
