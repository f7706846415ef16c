using UnityEngine;

/// <summary>
/// A bullet's end that explodes: when the bullet is taken off the server, bulletPrefab (the blast,
/// of explodeRadius) is spawned where it ended with the bullet's damage, owner and targets.
/// </summary>
public class BulletDestroyModule_Explode : BulletDestroyModule
{
    public GameObject bulletPrefab;
    public float explodeRadius = 1f;

    public void Explode(Bullet bullet)
    {
        if (bulletPrefab)
        {
            Vector3 position = bullet.transform.position;
            Bullet.Pool.Spawn(bulletPrefab, position, false, bullet.fromType, bullet.damageId, bullet.damage, bullet.staggeringLevel,
                bullet.externalForcePower, bullet.owner, bullet.targetFactionLayers, 0f, position, position);
        }
    }
}
