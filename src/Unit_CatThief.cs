/*
 * Runs a jump-then-strike attack for an enemy that leaps toward where it is looking and swings
 * when it lands. On the server, JumpAttack locks movement, lowers gravity and sets a horizontal
 * velocity. RpcJump starts the JUMP animation and a warning line on clients. Update moves the body
 * while airborne. Landing lets the animation go to ATTACK, where BeginFireAnimation creates the
 * swing and EndFireAnimation removes it. EndAttackAnimation restores gravity, steering and
 * movement; the cancel path runs it too, so an interrupted attack still unlocks the unit.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_CatThief : UnitAvatar
{
    public WeaponShoulder shoulder;
    public Transform attackPoint;
    public NewWeaponFireData fireData;
    /// <summary>
    /// Attack lock. JumpAttack sets it and only the server clears it, in EndAttackAnimation; Update
    /// moves the body only while it is set.
    /// </summary>
    public bool isAttackingServerside;
    private List<CombatBehaviour> hit = new List<CombatBehaviour>();
    /// <summary>
    /// The swing created by BeginFireAnimation, kept so EndFireAnimation can destroy it early.
    /// </summary>
    private ProjectileBase currentSwing;
    private Vector3 attackDir = Vector3.zero;
    public float jumpTime = 2f;
    public float jumpMaxDistance = 5f;
    public float jumpAttackGravityScale = 0.5f;
    private Vector3 jumpVelocity = Vector3.zero;
    /// <summary>
    /// Client-side animation flag: RpcJump sets it, and BeginAttackAnimation or a cancel clears it,
    /// so the FSM does not re-enter JUMP.
    /// </summary>
    private bool jumpingAnimation;
    /// <summary>
    /// Gravity scale captured in Awake and restored after the lowered jump gravity.
    /// </summary>
    private float saveGravityScale;

    [Header("공격 경고")]
    public float attackWarningTime = 1.5f;

    private UI_AOEWarning_RangeAttackLine warningInstance;

    protected override void Awake()
    {
        base.Awake();
        saveGravityScale = TopdownRigidbody.gravityScale;
    }
    protected override void Update()
    {
        base.Update();
        if (warningInstance)
        {
            // Keeps the warning line aimed from the current position toward the look target, 2
            // units long, until it despawns; after that the reference is dropped.
            if (warningInstance.IsSpawned)
            {
                var dir = (Vector3)CurrentLookingPosition - transform.position;
                //기본 공격 방향 예측선
                warningInstance.SetFromTo(transform.position, transform.position + dir.normalized * 2);
            }
            else
                warningInstance = null;
        }
        if (shoulder)
        {
            float ang = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, ang);
        }


        if (isAttackingServerside)
        {
            if (!TopdownRigidbody.IsGrounded)
            {
                // Only the side with transform authority applies the airborne step, at
                // jumpVelocity per second.
                if (transformAuthority)
                {
                    TopdownRigidbody.RequestMove(Time.deltaTime * jumpVelocity);
                }
            }
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (fireData && attackPoint)
        {
            fireData.DrawGizmos(attackPoint.position);
        }
        if (attackPoint)
            GizmosExtensions.DrawArrowLine(attackPoint.position, attackPoint.position + attackDir);
    }


    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> base_t = base.SetAnimationTransition();
        base_t.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput), false));
        base_t.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false));
        base_t.Add(new FSMTransitionMetadata("MOVE", "JUMP", new FSMTransitionCriteria(() => jumpingAnimation), false));
        base_t.Add(new FSMTransitionMetadata("IDLE", "JUMP", new FSMTransitionCriteria(() => jumpingAnimation), false));
        // The swing starts on landing rather than on a timer; ATTACK returns to IDLE
        // unconditionally.
        base_t.Add(new FSMTransitionMetadata("JUMP", "ATTACK", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded), false));
        base_t.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        return base_t;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        // Only gravity is restored here; the lock and movement are released by EndAttackAnimation
        // on the cancel RPC.
        if (isAttackingServerside)
        {
            if (isServer)
            {
                TopdownRigidbody.SetGravityScale(saveGravityScale);
            }
        }
    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // Removes any live swing, releases the attack lock on the server and stops the JUMP
        // animation.
        EndFireAnimation();
        EndAttackAnimation();
        jumpingAnimation = false;
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
    }

    public void JumpAttack()
    {
        if (!isAttackingServerside)
        {
            isAttackingServerside = true;
            steeringSpeed = 0.2f;
            CanMove = false;
            var delta = CurrentLookingPosition - (Vector2)transform.position;
            // Jump length is the gap to the look target minus 1, clamped to 0 to jumpMaxDistance.
            // A target 6 units away gives 5, so the velocity is 5 / 2 = 2.5 per second over the
            // default 2 s jumpTime.
            float distance = (delta.magnitude - 1f);
            if (distance <= 0)
            {
                distance = 0;
            }
            if (distance >= jumpMaxDistance)
            {
                distance = jumpMaxDistance;
            }
            jumpVelocity = delta.normalized * (distance / jumpTime);
            // With the default values the upward velocity is 25 * 0.5 * 2 * 0.5 = 6.25, under half
            // gravity.
            TopdownRigidbody.SetGravityVelocityAndScale(-(-25 * jumpAttackGravityScale) * jumpTime * 0.5f, jumpAttackGravityScale);
            RpcJump(jumpVelocity);
        }
    }

    [ClientRpc]
    private void RpcJump(Vector3 jumpVelocity)
    {
        jumpingAnimation = true;
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The warning line lasts attackWarningTime, which is independent of jumpTime.
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + jumpVelocity.normalized * 2, AOEWarningFactory.HostileWarningColor, attackWarningTime);
        }
    }

    public void BeginAttackAnimation()
    {
        if (jumpingAnimation)
        {
            jumpingAnimation = false;
        }
        // The swing direction is fixed here at 3 units toward the look target, and steering is
        // frozen so the strike keeps that aim.
        attackDir = (Vector3)(CurrentLookingPosition - (Vector2)transform.position).normalized * 3;
        steeringSpeed = 0f;
    }
    public void EndAttackAnimation()
    {
        if (isServer && isAttackingServerside)
        {
            isAttackingServerside = false;
            if (isServer)
            {
                TopdownRigidbody.SetGravityScale(saveGravityScale);
            }
            steeringSpeed = 1f;
            CanMove = true;
        }
    }
    public void BeginFireAnimation()
    {
        if (isServer)
        {
            // Each swing is given an empty hit list, and the created projectile is captured
            // through the callback into currentSwing.
            hit.Clear();
            fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, attackPoint.position + attackDir, 0f, (idx, obj) => currentSwing = obj, hit);
        }
    }
    public void EndFireAnimation()
    {
        if (isServer)
        {
            if (currentSwing)
            {
                currentSwing.DestroySelf(false);
                currentSwing = null;
            }
        }
    }
}
