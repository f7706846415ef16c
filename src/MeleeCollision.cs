using UnityEngine;

/// <summary>
/// A melee hitbox, spawned through Pool from the "MeleeCollision" resources or any melee prefab.
/// For lifeTime seconds the server hits what its colliders overlap, then it despawns.
/// </summary>
public class MeleeCollision : ProjectileBase
{
    public static ProjectileSpawner<MeleeCollision> Pool;

    public float lifeTime = 0.1f;
    private float elapsed;

    public override void OnSpawn()
    {
        base.OnSpawn();
        elapsed = 0f;
    }

    private void Update()
    {
        if (!isServer || !IsSpawned)
        {
            return;
        }

        TryAttackOverlapped();
        if ((elapsed += Time.deltaTime) >= lifeTime)
        {
            DestroySelf();
        }
    }
}
