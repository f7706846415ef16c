using Mirror;
using UnityEngine;

/// <summary>
/// A tentacle that Askard's patterns leave standing in the arena until it is broken (by hits, or by
/// BreakForce when Askard clears the arena). On the server it strikes a hostile avatar that comes
/// within meleeRadius (its melee bullet around itself) and shoots one farther off, within
/// rangeRadius, with its range bullet, each on its own timer, with the damage SetDamage gave. It
/// rests while its owner changes phase, and breaks once its owner is gone or dead.
/// </summary>
public class AskardTentacle : BreakableProp
{
    public UnitAI_BossBasic ownerAI;

    public GameObject meleeBulletPrefab;
    public GameObject rangeBulletPrefab;
    public float meleeRadius = 1.25f;
    public float rangeRadius = 6f;
    public Timer meleeTimer = new Timer(1.5f);
    public Timer rangeTimer = new Timer(3f);

    private float meleeDamage;
    private float rangeDamage;
    private static TopdownRigidbody[] cachedSearchHits = new TopdownRigidbody[5];

    public void SetDamage(float melee, float range)
    {
        meleeDamage = melee;
        rangeDamage = range;
    }

    public override void BreakForce()
    {
        if (isServer && gameObject)
            NetworkServer.Destroy(gameObject);
    }

    /// <summary>Its owner's own attacks (its strikes and shots among them) pass through it.</summary>
    public override bool CheckCustomCondition(DamageInstance instance)
    {
        return !ownerAI || instance.origin != ownerAI.Avatar;
    }

    protected override void Update()
    {
        base.Update();

        if (!isServer || IsBroken)
            return;

        if (!ownerAI || ownerAI.Avatar.IsDead)
        {
            BreakForce();
            return;
        }

        if (ownerAI.IsLifeDecreased)
            return;

        UnitAvatar owner = ownerAI.Avatar;
        UnitAvatar target = FindNearestTarget(owner);
        bool meleeReady = meleeTimer.Update(Time.deltaTime);
        bool rangeReady = rangeTimer.Update(Time.deltaTime);
        if (!target)
            return;

        float distance = Vector2.Distance(target.transform.position, transform.position);
        if (distance <= meleeRadius && meleeReady)
        {
            Bullet.Pool.Spawn(meleeBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                meleeDamage, 25, 5f, owner, owner.GetHostileFactionLayers(), 0f, transform.position, target.transform.position);
        }
        else if (distance > meleeRadius && rangeReady)
        {
            Bullet.Pool.Spawn(rangeBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack",
                rangeDamage, 5, 2f, owner, owner.GetHostileFactionLayers(), 0f, transform.position, target.transform.position);
        }
    }

    private UnitAvatar FindNearestTarget(UnitAvatar owner)
    {
        UnitAvatar nearest = null;
        int count = TopdownSpatialHash.CircleCastNonAlloc(transform.position, rangeRadius, cachedSearchHits);
        for (int i = 0; i < count; i++)
        {
            UnitAvatar avatar = cachedSearchHits[i].GetComponent<UnitAvatar>();
            if (!avatar || avatar == owner || avatar.IsDead || avatar.IsInvulnerable
                || RuntimeFactionManager.Instance.GetRelationBehaviour(owner.faction, avatar.faction, owner.attackableTargetSelector) != ERelationBehaviour.Hostile)
                continue;

            if (!nearest || Vector2.Distance(avatar.transform.position, transform.position) < Vector2.Distance(nearest.transform.position, transform.position))
                nearest = avatar;
        }
        return nearest;
    }
}
