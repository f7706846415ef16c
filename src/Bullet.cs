using FMODUnity;
using UnityEngine;

/// <summary>
/// A flying projectile, spawned through Pool from the "Bullet" resources or any bullet prefab.
/// When it hits, the clients play its attack-succeeded sound and effect (turned to the hit angle
/// plus an offset and a random error within attackSucceededFxAngleError); its DestroyModule, if
/// the prefab has one, shows its end.
/// </summary>
public class Bullet : ProjectileBase
{
    public static ProjectileSpawner<Bullet> Pool;

    public EventReference attackSucceededSoundEvent;
    public GameObject attackSucceededFxPrefab;
    public float attackSucceededFxAngleOffset;
    public float attackSucceededFxAngleError;
    /// <summary>Hits even with no owner (a trap's bullet).</summary>
    public bool canAttackEvenIfOwnerIsNull;

    public BulletDestroyModule DestroyModule => GetComponent<BulletDestroyModule>();
}
