using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// A root the root demon's laser pattern raises in the boss zone. After warningTime it fires its
/// beam, a box of laserSize around it that hurts the hostile units inside, once (twice, laserInterval
/// apart, in the hard pattern), then it goes away. ForcedEndLaser ends it at once.
/// </summary>
public class RootDemonLaserRoot : NetworkBehaviour
{
    private static Collider2D[] colliders = new Collider2D[20];

    public float warningTime = 1f;
    public float laserInterval = 0.5f;
    public Vector2 laserSize = new Vector2(1.5f, 12f);

    private Unit_RootDemonPart owner;
    private float damageRatio = 1f;
    private int laserCount = 1;
    private bool isEnded;

    public void SetOwner(Unit_RootDemonPart owner, float damageRatio)
    {
        this.owner = owner;
        this.damageRatio = damageRatio;
        StartCoroutine(LaserCoroutine());
    }

    public void SetHardPatternActivated(bool activated)
    {
        laserCount = activated ? 2 : 1;
    }

    public void ForcedEndLaser()
    {
        if (isEnded)
            return;
        isEnded = true;
        StopAllCoroutines();
        NetworkServer.Destroy(gameObject);
    }

    private IEnumerator LaserCoroutine()
    {
        yield return new WaitForSeconds(warningTime);
        for (int i = 0; i < laserCount; i++)
        {
            if (i > 0)
                yield return new WaitForSeconds(laserInterval);
            FireLaser();
        }
        ForcedEndLaser();
    }

    private void FireLaser()
    {
        int count = Physics2D.OverlapBoxNonAlloc(transform.position, laserSize, 0f, colliders, CombatManager.Topdown1FLayerMask);
        for (int i = 0; i < count; i++)
        {
            if (colliders[i].TryGetComponent(out Hitbox hitbox) && hitbox.GetCombatBehaviour() is CombatBehaviour target)
            {
                var impact = DamageInstance.GetDamage(owner, SkillName.BasicAttack, target.transform.position, owner.GetHostileFactionLayers(),
                    owner.RequestStandardDamage() * damageRatio, EDamageType.Projectile, EDamageFromType.DirectAttack);
                target.ApplyDamage(impact);
            }
        }
    }
}
