/*
 * Runs a server-driven jump attack for an enemy that leaps toward where it is looking, throws a
 * fan of projectiles in mid-air and is pushed back the way it came. JumpAttack sets the arc and
 * the horizontal velocity. Update then advances jumpTimer, fires the throw animation at 75% of
 * jumpTime, moves the body while airborne and ends the attack on landing. Client RPCs mirror
 * IsJumping, show a warning line and raise the attack trigger that the animation transitions read.
 * Both cancel paths undo this state, so that gravity, movement and the trigger never stay set
 * after an interrupted jump.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class Unit_CatAssassin : UnitAvatar
{
    public WeaponShoulder shoulder;
    public Transform attackPoint;
    public NewWeaponFireData fireData;
    public int shurikenCount = 4;
    /// <summary>
    /// One-shot flag set by RpcFireShurikenAnimation; the JUMP to ATTACK transition reads it, and
    /// OnRpcCancelCurrentAction clears it.
    /// </summary>
    private Trigger attackAnimationTrigger = new Trigger();
    public bool IsAttackingServerside { get; private set; }
    private List<CombatBehaviour> hit = new List<CombatBehaviour>();
    private Vector3 attackDir = Vector3.zero;
    public float jumpTime = 2f;
    public float jumpMaxDistance = 5f;
    public float jumpAttackGravityScale = 0.5f;
    /// <summary>
    /// Horizontal velocity per second, applied while airborne; BeginAttackAnimation reverses and
    /// shrinks it.
    /// </summary>
    private Vector3 moveVelocityWhenJumping = Vector3.zero;
    /// <summary>
    /// Lets the throw fire only once per jump; JumpAttack arms it and Update disarms it.
    /// </summary>
    private bool isJumpAttackChance;
    private float jumpTimer;
    /// <summary>
    /// Gravity scale captured in Awake, restored on landing and on cancel, because JumpAttack swaps
    /// in jumpAttackGravityScale.
    /// </summary>
    private float saveGravityScale;

    [Header("공격 경고")]
    private UI_AOEWarning_RangeAttackLine warningInstance;
    public bool IsJumping { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        saveGravityScale = TopdownRigidbody.gravityScale;
    }
    protected override void Update()
    {
        base.Update();
        if (shoulder)
        {
            // Rotates the shoulder each frame so it follows the look target.
            float ang = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, ang);
        }
        if (warningInstance)
        {
            // While the warning line is still spawned, it is re-aimed from the current position
            // toward the look target, 2 units long; once it has despawned, the reference is
            // dropped.
            if (warningInstance.IsSpawned)
            {
                var dir = (Vector3)CurrentLookingPosition - transform.position;
                //기본 공격 방향 예측선
                warningInstance.SetFromTo(transform.position, transform.position + dir.normalized * 2);
            }
            else
                warningInstance = null;
        }
        //서버에서만 실행하는 주기 처리...
        if (isServer)
        {
            if (IsJumping)
            {
                jumpTimer += Time.deltaTime;
                
                // At 15% of jumpTime (0.3 s with the default 2) the phase moves from None to
                // Ready; the throw check is only reached after that.
                if (attackPhase == EMonsterAttackPhase.None)
                {
                    if(jumpTimer >= jumpTime * 0.15f)
                    {
                        attackPhase = EMonsterAttackPhase.Ready;
                    }
                }
                else if(isJumpAttackChance)
                {
                    // At 75% of jumpTime (1.5 s by default) the throw animation is triggered on
                    // clients, once per jump.
                    if(jumpTimer >= jumpTime * 0.75f)
                    {
                        isJumpAttackChance = false;
                        RpcFireShurikenAnimation();
                    }
                }

                if (!TopdownRigidbody.IsGrounded)
                {
                    // Only the side with transform authority moves the body, which stops the
                    // mid-air step from being applied twice.
                    if (transformAuthority)
                    {
                        TopdownRigidbody.RequestMove(moveVelocityWhenJumping * Time.deltaTime);
                    }
                }
                else
                {
                    // Landing ends the jump: clients clear IsJumping, gravity returns to its saved
                    // scale and the attack lock is released.
                    RpcSetJump(false);
                    TopdownRigidbody.SetGravityScale(saveGravityScale);
                    attackPhase = EMonsterAttackPhase.None;
                    if (IsAttackingServerside)
                    {
                        IsAttackingServerside = false;
                        CanMove = true;
                    }
                }   
            }
        }
    }

    [ClientRpc]
    public void RpcFireShurikenAnimation()
    {
        attackAnimationTrigger.SetValue(true);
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
        // Units only move between IDLE and JUMP through IsJumping, which is only assigned in
        // RpcSetJump.
        base_t.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput), false));
        base_t.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput), false));
        base_t.Add(new FSMTransitionMetadata("MOVE", "JUMP", new FSMTransitionCriteria(() => IsJumping), false));
        base_t.Add(new FSMTransitionMetadata("IDLE", "JUMP", new FSMTransitionCriteria(() => IsJumping), false));
        base_t.Add(new FSMTransitionMetadata("JUMP", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false));
        base_t.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded), true));

        return base_t;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
        // Undoes the 0.2 and 0 steering values set by the jump and by the throw.
        steeringSpeed = 1;
        if (IsAttackingServerside)
        {
            IsAttackingServerside = false;
            CanMove = true;
        }
    }

    [ClientRpc]
    public void RpcSetJump(bool value)
    {
        IsJumping = value;
    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        if (isServer)
        {
            // Only the server restores gravity, and only if a jump was in progress.
            if (IsJumping)
            {
                RpcSetJump(false);
                TopdownRigidbody.SetGravityScale(saveGravityScale);
            }
        }
        EndFireAnimation();
        attackPhase = EMonsterAttackPhase.None;
        // Clears a pending trigger so that a cancelled throw cannot later force JUMP to ATTACK.
        attackAnimationTrigger.SetValue(false);
    }

    public void JumpAttack()
    {
        if (!IsAttackingServerside)
        {
            IsAttackingServerside = true;
            CanMove = false;
            steeringSpeed = 0.2f;
            // Distance is the gap to the look target minus 1, clamped to 0 to jumpMaxDistance. A
            // target 4 units away gives 3, so the velocity is 3 / 2 = 1.5 per second. A target 10
            // units away clamps to 5, giving 2.5 per second. A target within 1 unit gives 0, so
            // the unit jumps in place.
            var delta = CurrentLookingPosition - (Vector2)transform.position;
            float distance = delta.magnitude - 1f;
            if (distance <= 0)
            {
                distance = 0;
            }
            if(distance >= jumpMaxDistance)
            {
                distance = jumpMaxDistance;
            }

            moveVelocityWhenJumping = delta.normalized * (distance / jumpTime);
            isJumpAttackChance = true;
            jumpTimer = 0f;
            // With the default scale of 0.5 and a jumpTime of 2, the starting vertical velocity is
            // 25 * 0.5 * 2 * 0.5 = 6.25.
            TopdownRigidbody.SetGravityVelocityAndScale( - (-25 * jumpAttackGravityScale) * jumpTime * 0.5f, jumpAttackGravityScale);
            RpcSetJump(true);
            // Sends the unclamped delta, so the warning line only shows direction, not landing
            // distance.
            RpcStartJump(delta);
        }
    }
    [ClientRpc]
    private void RpcStartJump(Vector2 delta)
    {
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        // The line is drawn when there is no CombatManager or it allows warnings for this unit; it
        // lasts until the throw moment at 75% of jumpTime.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            //Jump Line을 표시한다....
            warningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + (Vector3)delta.normalized * 2, AOEWarningFactory.HostileWarningColor, jumpTime * 0.75f);
        }
    }
    public void BeginAttackAnimation()
    {
        if (isServer)
        {
            attackDir = (Vector3)(CurrentLookingPosition - (Vector2)transform.position).normalized * 3;
            steeringSpeed = 0f;

            // Server only: it gives a fresh upward kick of 25 * scale * 0.4, so 5 at scale 0.5. It
            // also turns the horizontal velocity backward at 65% strength, so 1.5 becomes -0.975.
            TopdownRigidbody.SetGravityVelocity(-(-25 * TopdownRigidbody.gravityScale) * 0.4f);
            //이동 속도 반전...
            moveVelocityWhenJumping *= (-0.65f);
        }
    }
    public void BeginFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;
            if (isServer)
            {
                hit.Clear();
                // The fan is centred on the direction opposite the look target.
                float angle = BratavexUtility.GetAngleFromVector((CurrentLookingPosition - (Vector2)transform.position).normalized * -1);
                if (fireData != null)
                {
                    // The fan spans 120 degrees. With 4 projectiles the spacing is 40, giving
                    // offsets of -60, -20, 20 and 60 around the reversed direction. Each
                    // projectile starts one unit from the body along its angle and is aimed at the
                    // look position.
                    float fanSpacing = 120f / (shurikenCount - 1);

                    for (int i = 0; i < shurikenCount; i++)
                    {
                        fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position + BratavexUtility.GetVector3FromAngle(angle + -60f + (fanSpacing * i)), CurrentLookingPosition, TopdownActor.YPos);
                    }
                }
            }
        }
    }
    public void EndFireAnimation()
    {
        // The phase only moves to EndOfAttack after a fire; otherwise it is left unchanged.
        if (attackPhase == EMonsterAttackPhase.Fire)
        {
            attackPhase = EMonsterAttackPhase.EndOfAttack;
        }
    }

    public void CreateCastCircle()
    {
        // Spawns the casting circle just above the unit's position, then sets EndRequest on its
        // magic-circle transition when the effect has an override transition.
        var fx = SpriteFx.Pool.Spawn(ActiveSkillDatabase.FindCastingCircleByClass(EMagicClass.Curse), transform.position + new Vector3(0, 0.001f));
        fx.SetBodyYPos(TopdownActor.CenterYPos);
        if(fx.overrideAnimationTransition)
        {
            ((fx.overrideAnimationTransition) as SpriteFxAnimation_MagicCircle).EndRequest = true;
        }
    }
}
