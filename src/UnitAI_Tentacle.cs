/*
 * Chooses between a melee and a ranged attack for the tentacle whenever its unit allows attacking.
 * Every 0.1 s a circle query around it looks for an enemy avatar. Melee takes priority, and the
 * ranged attack is considered only when no enemy is close. Each attack has its own delay timer,
 * advanced by attack-speed-scaled time until it reports ready and reset to zero when its attack
 * fires.
 */
using UnityEngine;

public class UnitAI_Tentacle : UnitAI_NewBasic
{
    #region Component
    private Unit_Tentacle tentacle;
    #endregion

    #region public Timers & Vars

    [Header("Range Attack")]
    public Timer rangeAttackDelayTimer = new Timer(3f, false, false);
    public float rangeAttackCheckRadius = 8f;

    
    [Header("Melee Attack")]
    public Timer meleeAttackCheckTimer = new Timer(0.1f);
    public Timer meleeAttackDelayTimer = new Timer(1f, false, false);
    public float meleeAttackCheckRadius = 3f;
    /// <summary>
    /// Reused result buffer for the circle query; only the first hitCount entries are read.
    /// </summary>
    private TopdownRigidbody[] hits = new TopdownRigidbody[5];
    private bool canMeleeAttack = false;


    #endregion

    protected override void Awake()
    {
        base.Awake();
        tentacle = GetComponent<Unit_Tentacle>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        if (tentacle.CanAttack)
        {
            if (meleeAttackCheckTimer.Update(Time.deltaTime))
            {
                canMeleeAttack = false;
                // Melee readiness is recomputed from scratch on each query, so an enemy that walks
                // away clears it.
                int hitCount = TopdownSpatialHash.CircleCastNonAlloc(transform.position, meleeAttackCheckRadius, hits);
                for (var i = 0; i < hitCount; ++i)
                {
                    UnitAvatar unitAvatar = hits[i].GetComponent<UnitAvatar>();
                    // Skips the tentacle's own body and any hit without a UnitAvatar.
                    if (unitAvatar && hits[i].transform != tentacle.transform)
                    {
                        if (GetRelation(unitAvatar) == ERelationBehaviour.Hostile)
                        {
                            canMeleeAttack = true;
                            break;
                        }
                    }
                }
            }

            // The delay timer advances only while it is not ready, so once ready it holds until an
            // enemy comes close.
            if(meleeAttackDelayTimer.Check())
            {
                if(canMeleeAttack)
                {
                    tentacle.MeleeAttack();
                    meleeAttackDelayTimer.Ratio = 0f;
                    canMeleeAttack = false;
                    // Returning here skips the ranged check for this frame.
                    return;
                }
            }
            else
            {
                meleeAttackDelayTimer.AddTimer(Time.deltaTime * attackSpeed);
            }

            if(canMeleeAttack == false)
            {
                if(rangeAttackDelayTimer.Check())
                {
                    Vector2 distance = CurrentTarget.transform.position - transform.position;
                    // The ranged attack needs the current target within rangeAttackCheckRadius;
                    // when ready and the target is farther, the timer simply stays ready.
                    if(distance.magnitude <= rangeAttackCheckRadius)
                    {
                        tentacle.RangeAttack();
                        rangeAttackDelayTimer.Ratio = 0f;
                        return;
                    }
                }
                else
                {
                    rangeAttackDelayTimer.AddTimer(Time.deltaTime * attackSpeed);
                }
            }
        }
    }
}
