using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gun on a wall of the Library Guard's arena. Up raises it; each Fire sends one bullet of the
/// boss's across the arena along fireDirection, the volley's hits shared through sharedTargets.
/// </summary>
public class LibraryGuardZigzagGun : MonoBehaviour
{
    public GameObject bulletPrefab;
    public GameObject body;
    public Vector2 fireDirection = Vector2.right;
    public float range = 16;

    public void Up()
    {
        if (body)
        {
            body.SetActive(true);
        }
    }

    public void Fire(CombatBehaviour owner, long targetFactionLayers, float damage, int staggeringLevel, List<CombatBehaviour> sharedTargets)
    {
        Vector2 from = transform.position;
        Bullet.Pool.Spawn(bulletPrefab, from, false, EDamageFromType.DirectAttack, "BasicAttack", damage, staggeringLevel, 1f,
            owner, targetFactionLayers, 0f, from, from + fireDirection.normalized * range, sharedTargets);
    }
}
