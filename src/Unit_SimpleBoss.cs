using System.Collections;
using UnityEngine;

/// <summary>
/// The simple boss's body: bullet patterns its AI starts while it is Idle, the state going back
/// to Idle when a pattern ends. Firebullet shoots one bullet at what it looks at; FireMultibullet
/// count bullets at it one every interval seconds, every second and third a little aside; FireTetrisBullet a
/// bullet from each of the arena's fire points straight down across the arena.
/// </summary>
public class Unit_SimpleBoss : UnitAvatar
{
    public GameObject bulletPrefab;
    public float spreadAngle = 10f;
    public float bulletRange = 12f;

    public ESimpleBossState state = ESimpleBossState.Idle;

    public void Firebullet()
    {
        FireMultibullet(1, 0f);
    }

    public void FireMultibullet(int count, float interval)
    {
        if (state == ESimpleBossState.Idle)
        {
            StartCoroutine(MultibulletCoroutine(count, interval));
        }
    }

    public void FireTetrisBullet(Transform[] fireStartPoints)
    {
        if (state == ESimpleBossState.Idle)
        {
            foreach (Transform point in fireStartPoints)
            {
                FireBullet(point.position, point.position + Vector3.down * bulletRange);
            }
        }
    }

    private IEnumerator MultibulletCoroutine(int count, float interval)
    {
        state = ESimpleBossState.Attack;
        for (int i = 0; i < count; i++)
        {
            Vector2 toTarget = CurrentLookingPosition - (Vector2)transform.position;
            float angle = BratavexUtility.GetAngleFromVector(toTarget) + ((i + 1) % 3 - 1) * spreadAngle;
            FireBullet(transform.position, (Vector2)transform.position + BratavexUtility.GetVector2FromAngle(angle) * bulletRange);
            yield return new WaitForSeconds(interval);
        }
        state = ESimpleBossState.Idle;
    }

    private void FireBullet(Vector2 from, Vector2 to)
    {
        Bullet.Pool.Spawn(bulletPrefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(),
            0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, from, to);
    }
}
