/*
 * Creates a new instance of one prefab on each Spawn, links it back through parent, calls OnSpawn,
 * spawns it on the server and tracks it in a list. Despawn and Clear call OnDespawn and destroy
 * instances rather than keeping them for reuse.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class NetworkSingleObjectPoolingFactory
{
    List<NetworkObjectPoolable> spawned = new List<NetworkObjectPoolable>();

    public NetworkObjectPoolable prefab;

    public void Initialize(Transform parent, GameObject poolablePrefab)
    {
        Clear();
        prefab = poolablePrefab.GetComponent<NetworkObjectPoolable>();
    }

    public NetworkObjectPoolable Spawn(Vector3 pos)
    {
        NetworkObjectPoolable instance = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);

        instance.parent = this;
        instance.OnSpawn();

        NetworkServer.Spawn(instance.gameObject);
        spawned.Add(instance);
        return instance;
    }

    public void Despawn(NetworkObjectPoolable pooled)
    {
        pooled.OnDespawn();
        NetworkServer.Destroy(pooled.gameObject);
        spawned.Remove(pooled);
    }

    public void Clear()
    {
        foreach(NetworkObjectPoolable poolable in spawned)
        {
            // Instances already destroyed elsewhere test false here and are only dropped from the
            // list.
            if (poolable)
            {
                poolable.OnDespawn();
                NetworkServer.Destroy(poolable.gameObject);
            }
        }
        spawned.Clear();
    }
}
