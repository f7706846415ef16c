using Mirror;
using UnityEngine;

/// <summary>
/// A blast over a box of size around its position. When the server spawns it, it hits once every
/// unit in the box whose faction attackFaction holds, for damage (plus nonPlayerAdditionalDamage
/// on units that are not players); without an owner it hits only when canAttackEvenIfOwnerIsNull.
/// It is gone after lifeTime seconds.
/// </summary>
public class WideAreaExplosion : NetworkBehaviour
{
    [SyncVar] public UnitAvatar owner;
    [SyncVar] public Vector2 size = Vector2.one;
    [SyncVar] public bool onTransparentOnMultiplayer;
    public long attackFaction;
    public float damage;
    public float nonPlayerAdditionalDamage;
    public bool canAttackEvenIfOwnerIsNull;
    public EDamageElementalType damageElementalType = EDamageElementalType.Physical;
    public string damageId = "WideAreaExplosion";
    public string swingId;
    public int staggerLevel = 1;
    public float lifeTime = 0.5f;

    public UnitAvatar Networkowner { get => owner; set => owner = value; }
    public Vector2 Networksize { get => size; set => size = value; }
    public bool NetworkonTransparentOnMultiplayer { get => onTransparentOnMultiplayer; set => onTransparentOnMultiplayer = value; }

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (owner || canAttackEvenIfOwnerIsNull)
        {
            foreach (UnitAvatar unit in new System.Collections.Generic.List<UnitAvatar>(UnitAvatar.AllUnits))
            {
                Vector2 offset = unit ? unit.transform.position - transform.position : Vector3.zero;
                if (unit && Mathf.Abs(offset.x) <= size.x * 0.5f && Mathf.Abs(offset.y) <= size.y * 0.5f)
                {
                    float amount = damage + (unit is PlayerAvatar ? 0f : nonPlayerAdditionalDamage);
                    DamageInstance instance = DamageInstance.GetDamage(owner, damageId, unit.transform.position, attackFaction, amount, EDamageType.Normal,
                        owner ? EDamageFromType.DirectAttack : EDamageFromType.Trap, (Vector2)(unit.transform.position - transform.position), staggerLevel);
                    instance.elementalType = damageElementalType;
                    unit.ApplyDamage(instance);
                }
            }
        }
    }

    private void Update()
    {
        if (isServer && (lifeTime -= Time.deltaTime) <= 0f)
        {
            NetworkServer.Destroy(gameObject);
        }
    }
}
