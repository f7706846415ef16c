using Mirror;
using UnityEngine;

/// <summary>
/// The lizard demon's twister sword: flies from the boss to its target point and there cuts
/// whoever of the boss's foes stands within its radius, then is gone.
/// </summary>
public class SwordSphere : NetworkBehaviour
{
    public float speed = 6f;
    public float radius = 1f;
    private Unit_LizardDemon owner;
    private Vector3 targetPosition;
    private readonly Collider2D[] colliders = new Collider2D[16];

    public void Initialize(Unit_LizardDemon owner, Vector3 targetPosition)
    {
        this.owner = owner;
        this.targetPosition = targetPosition;
    }

    private void Update()
    {
        if (!isServer || !owner)
        {
            return;
        }
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
        if (transform.position != targetPosition)
        {
            return;
        }
        int count = Physics2D.OverlapCircleNonAlloc(transform.position, radius, colliders, CombatManager.Topdown1FLayerMask);
        for (int i = 0; i < count; i++)
        {
            if (colliders[i].TryGetComponent<Hitbox>(out var hitbox) && hitbox.GetCombatBehaviour() is CombatBehaviour target && target != owner)
            {
                target.ApplyDamage(DamageInstance.GetDamage(owner, "SwordSphere", transform.position, owner.GetHostileFactionLayers(EDamageFromType.DirectAttack),
                    owner.RequestStandardDamage(), EDamageType.Slice, EDamageFromType.DirectAttack));
            }
        }
        NetworkServer.Destroy(gameObject);
    }
}
