/*
 * Network behaviour whose Despawn hands itself back to the factory that Spawn stored in parent.
 */
using Mirror;
using UnityEngine;

public abstract class NetworkObjectPoolable : NetworkBehaviour
{
    [System.NonSerialized]
    public NetworkSingleObjectPoolingFactory parent;

    public abstract void OnSpawn();
    public abstract void OnDespawn();

    public void Despawn() => parent.Despawn(this);
}
