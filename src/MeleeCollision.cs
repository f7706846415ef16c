using UnityEngine;

/// <summary>
/// A melee hitbox, spawned through Pool from the "MeleeCollision" resources or any melee prefab.
/// For lifeTime seconds (or until despawned) the server hits what its colliders overlap, keeping
/// its place beside its owner as the owner moves (a charge sweeps its path), then it despawns.
/// </summary>
public class MeleeCollision : ProjectileBase
{
    public static ProjectileSpawner<MeleeCollision> Pool;

    public float lifeTime = 0.1f;
    private float elapsed;
    private Vector3 offsetFromOwner;

    public override void OnSpawn()
    {
        base.OnSpawn();
        elapsed = 0f;
        offsetFromOwner = owner ? transform.position - owner.transform.position : Vector3.zero;
    }

    private void Update()
    {
        if (!isServer || !IsSpawned)
        {
            return;
        }

        if (owner)
        {
            transform.position = owner.transform.position + offsetFromOwner;
        }
        TryAttackOverlapped();
        if ((elapsed += Time.deltaTime) >= lifeTime)
        {
            DestroySelf();
        }
    }
}
