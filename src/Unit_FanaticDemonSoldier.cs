/*
 * Runs a melee enemy's slash combo of attackCount swings, split between server-only logic and
 * client RPCs. On the server, StartAttack locks the attack direction and blocks movement input,
 * then RpcStartAttack sets the animation trigger on clients and shows a warning line. The warning
 * follows the unit until CreateAttack starts the swing. CreateAttack spawns swing projectiles from
 * fireData and fireData_Second in turn. EndAttackAnimation releases the movement block, and
 * CheckNextAttack either starts the next swing or ends the combo, then clears the swings and the
 * shared hit list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Mirror;

public class Unit_FanaticDemonSoldier : UnitAvatar
{
    public float attackWarningTime = 0.5f;
    public int attackCount = 2;
    public bool enableDoubleSlash = true;
    public NewWeaponFireData fireData;
    public NewWeaponFireData fireData_Second;

    /// <summary>
    /// Swing projectiles spawned by CreateAttack, kept so they can be destroyed when the attack
    /// ends or is cancelled.
    /// </summary>
    private List<ProjectileBase> swings = new List<ProjectileBase>();
    /// <summary>
    /// Passed to every CreateAttack call of one attack, and cleared in CheckNextAttack and
    /// CancelCurrentAction so the next attack starts with an empty list.
    /// </summary>
    private List<CombatBehaviour> hit = new List<CombatBehaviour>();
    private int curAttackCount = 0;
    private Vector3 attackDir = Vector3.zero;
    /// <summary>
    /// Picks which fire data the next CreateAttack uses; it alternates 0 and 1 and is reset to 0 by
    /// EndAttackAnimation.
    /// </summary>
    private int attackIndx = 0;
    private Trigger attackTrigger = new Trigger();
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;
    /// <summary>
    /// Set when the swing is created, which freezes the warning line's position and angle.
    /// </summary>
    private bool isStartAttackMove;

    public bool IsAttacking
    {
        get;
        private set;
    }

    public bool IsComboAttacking
    {
        get;
        private set;
    }

    protected override void Update()
    {
        base.Update();

        if (attackWarningObject)
        {
            if (!attackWarningObject.IsSpawned)
            {
                attackWarningObject = null;
                return;
            }

            // Until the swing starts, the warning is kept at the unit's center height and turned
            // toward where it is looking.
            if (!isStartAttackMove)
            {
                float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
                attackWarningObject.transform.position = transform.position + Vector3.up * TopdownActor.CenterYPos;
                attackWarningObject.SetAngle(angle);
            }
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (fireData)
        {
            fireData.DrawGizmos(this.transform.position);
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> toReturn = base.SetAnimationTransition();

        toReturn.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            return IsAvailableMoveByInput;
        }), false));
        toReturn.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));
        // enableDoubleSlash picks the state: ATTACK when it is true, ATTACK_ONCE when it is false.
        // Both are entered from IDLE or MOVE when the attack trigger fires.
        toReturn.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return enableDoubleSlash && attackTrigger.IsTriggered();
        }), false));
        toReturn.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return enableDoubleSlash && attackTrigger.IsTriggered();
        }), false));
        toReturn.Add(new FSMTransitionMetadata("MOVE", "ATTACK_ONCE", new FSMTransitionCriteria(() =>
        {
            return !enableDoubleSlash && attackTrigger.IsTriggered();
        }), false));
        toReturn.Add(new FSMTransitionMetadata("IDLE", "ATTACK_ONCE", new FSMTransitionCriteria(() =>
        {
            return !enableDoubleSlash && attackTrigger.IsTriggered();
        }), false));
        // Both attack states go back to IDLE under an always-true criterion, with the final flag
        // set on these two transitions only.
        toReturn.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));
        toReturn.Add(new FSMTransitionMetadata("ATTACK_ONCE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));
        return toReturn;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        
        // Null entries are skipped, so swings that are already gone are ignored.
        for (int i = 0; i < swings.Count; ++i)
        {
            if (swings[i] != null)
            {
                swings[i].DestroySelf(true);
            }
        }

        swings.Clear();
        hit.Clear();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clears combo state on clients; EndAttackAnimation only has an effect on the server.
        isStartAttackMove = false;
        lookAtAimedDir = true;
        IsComboAttacking = false;
        curAttackCount = 0;
        EndAttackAnimation();

        if (attackWarningObject)
        {
            if (attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }
            attackWarningObject = null;
        }
    }

    public void StartAttack()
    {
        // The guard keeps the movement-block counter at one increment per attack, matching the
        // single decrement in EndAttackAnimation.
        if (IsAttacking)
            return;

        IsAttacking = true;
        IsComboAttacking = true;
        lookAtAimedDir = false;
        // The warning area's length is the dash distance, doubled for a double slash. Example:
        // dash 3 with double slash gives (0, 6); a swing size of (2, 1) then makes it (2, 6.5).
        Vector2 attackArea = new Vector2(0, fireData.CalculateAttackDashDistance()) * (enableDoubleSlash ? 2 : 1);
        // Movement blocking is a counter, so raising it here must be paired with the decrement in
        // EndAttackAnimation.
        NetworkblockMoveByInput = (sbyte)(blockMoveByInput + 1);
        attackDir = (CurrentLookingPosition - (Vector2)this.transform.position).normalized;
        // Steering is zero during the windup. EndAttackAnimation then sets it to 1.5 mid-combo or
        // 1 otherwise, and CheckNextAttack sets it to 1 when the combo ends.
        steeringSpeed = 0;

        float angle = BratavexUtility.GetAngleFromVector((Vector2)attackDir);
        Vector2 swingSize = fireData.GetProjectileSize(angle);
        attackArea.x += swingSize.x;
        attackArea.y += swingSize.y * 0.5f;
        // Facing follows the horizontal part of the attack direction.
        TopdownRigidbody.Direction = attackDir.x;

        RpcStartAttack(attackDir, attackArea);
    }

    public void CheckNextAttack()
    {
        if(!isServer)
        {
            return;
        }
    
        // With attackCount 2, the first call makes the count 1 and starts another swing, and the
        // second call makes it 2 and ends the combo. StartAttack returns early while IsAttacking
        // is set, so EndAttackAnimation must run first.
        ++curAttackCount;
        if (curAttackCount >= attackCount)
        {
            IsComboAttacking = false;
            curAttackCount = 0;
            steeringSpeed = 1;
            lookAtAimedDir = true;
        }
        else
        {
            StartAttack();
        }

        hit.Clear();
        for (int i = 0; i < swings.Count; ++i)
        {
            if (swings[i] != null)
            {
                swings[i].DestroySelf(false);
            }
        }

        swings.Clear();
    }

    [ClientRpc]
    private void RpcStartAttack(Vector2 attackDir, Vector2 attackArea)
    {
        isStartAttackMove = false;
        attackTrigger.SetValue(true);

        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        // The warning is shown when there is no CombatManager or when it allows warnings for this
        // unit.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float angle = BratavexUtility.GetAngleFromVector(attackDir);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine((Vector2)transform.position + Vector2.up * TopdownActor.CenterYPos, attackArea, angle, attackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public void EndAttackAnimation()
    {
        if(!isServer)
        {
            return;
        }

        // Resetting this makes every attack start with fireData.
        attackIndx = 0;
        if(IsAttacking)
        {
            IsAttacking = false;

            if (IsComboAttacking)
            {
                steeringSpeed = 1.5f;
            }
            else
            {
                steeringSpeed = 1;
            }

            NetworkblockMoveByInput = (sbyte)(blockMoveByInput - 1);
        }
    }

    public void CreateAttack()
    {
        if(!isServer)
        {
            return;
        }

        if (!IsAttacking)
            return;

        isStartAttackMove = true;
        // The direction is taken again here, so the swing aims at the current look position and
        // not only the windup direction.
        attackDir = (CurrentLookingPosition - (Vector2)this.transform.position).normalized;

        if (attackIndx == 0)
        {
            // The swing aims at a point 5 units along attackDir. Each spawned projectile is
            // recorded in swings.
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, transform.position + attackDir * 5f, TopdownActor.CenterYPos,
            (int idx, ProjectileBase obj) =>
            {
                swings.Add(obj);
            }, hit);
        }
        else
        {
            fireData_Second.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, transform.position + attackDir * 5f, TopdownActor.CenterYPos,
            (int idx, ProjectileBase obj) =>
            {
                swings.Add(obj);
            }, hit);
        }

        ++attackIndx;
        // Cycles 0 → 1 → 0, so two calls within one attack use fireData and then fireData_Second.
        attackIndx %= 2;
    }
}
