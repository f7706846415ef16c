/*
 * Runs a monster's three attacks: a melee swing, a shockwave and a flying smash that rises, waits,
 * then falls onto a landing spot. The server starts each attack and sets IsAttacking and
 * attackPhase. It sends the chosen EState to clients by RPC, and the animation FSM reads that
 * state in SetAnimationTransition. The flying smash runs as a server-side phase machine in Update,
 * driven by the synced flyPhase: 1 rises, 2 waits, 3 falls and lands, 0 is idle. FlyingSmash,
 * StartFlyAnimation and FlyingSmash_Fall move it between phases. Warning areas are spawned on
 * clients before each hit and despawned when the attack lands or ends in EndAttackAnimation.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_GargoyleSoldier : UnitAvatar
{
    /// <summary>
    /// Chosen on clients by the Rpc* methods and read by the FSM transition criteria; reset to Idle
    /// when an attack ends or is cancelled.
    /// </summary>
    public enum EState
    {
        Idle = 0,
        Attack = 1,
        ShockWave = 2,
        FlyingSmash = 3
    }

    /// <summary>
    /// Set by RpcFlyingSmashLanding and read by the FLYINGSMASH_FALLING to FLYINGSMASH_SMASH
    /// transition, so the smash animation waits for the actual landing; cleared on cancel.
    /// </summary>
    private Trigger flyingSmashLandingAnimationTrigger = new Trigger();
    public EState CurrentState;
    [Header("Fire")]
    public WeaponShoulder shoulder;
    
    public Transform attackPoint;

    public NewWeaponFireData fireData;
    public NewWeaponFireData shockwaveFireData;
    public NewWeaponFireData flyStartFireData;
    public NewWeaponFireData flyingSmashFireData;
    [Header("Fly")]
    public float targetHeight = 5f;
    public float maxDistance = 7f;
    /// <summary>
    /// Height captured in FlyingSmash_Fall; the fall lerps YPosition from this value down to zero.
    /// </summary>
    private float fallStartHeight;

    /// <summary>
    /// Pause between FlyingSmash_Fall (phase 2) and the start of the fall (phase 3); also added to
    /// the ground warning's duration.
    /// </summary>
    private Timer delayFallTimer = new Timer(0.33f);
    private Timer fallingTimer = new Timer(0.2f);
    /// <summary>
    /// Added to the delay timer's time to size the landing warning's duration in
    /// RpcCreateFlyingSmashAOE.
    /// </summary>
    private float flySmashFallTime;
    
    /// <summary>
    /// 0 not flying, 1 rising, 2 waiting to fall, 3 falling; only the server advances it, and
    /// FLYINGSMASH_FLYING leaves on 2.
    /// </summary>
    [SyncVar]
    public int flyPhase = 0;
    public int NetworkflyPhase { get => flyPhase; set => flyPhase = value; }
    /// <summary>
    /// Reused buffer for the landing raycasts; only the first hit is read.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[2];
    [SyncVar] 
    public Vector2 flySmashLandingPos = Vector2.zero;
    public Vector2 NetworkflySmashLandingPos { get => flySmashLandingPos; set => flySmashLandingPos = value; }
    /// <summary>
    /// Offset from the position at the start of the fall to the landing spot, fixed when phase 3
    /// begins so the fall covers it exactly once.
    /// </summary>
    private Vector2 flySmashMoveDelta = Vector2.zero;
    private UI_AOEWarning_MeleeAttackLine_Windmill currentWarning;
    /// <summary>
    /// Backing SyncVar for IsFlyingSmashAttacking, true from FlyingSmash until EndAttackAnimation.
    /// </summary>
    [SyncVar] public bool isFlyingSmashLanding;
    public bool NetworkisFlyingSmashLanding { get => isFlyingSmashLanding; set => isFlyingSmashLanding = value; }
    #region 공격경고

    [Header("공격 경고")]
    public bool showAttackWarning = true;
    public float attackWarningTime = 0.5f;    
    
    [Header("공격 경고 (원거리)")]
    public float rangedAttackWarningTime = 0.5f;
    
    #endregion

    /// <summary>
    /// Unit vector toward the target times 3, set in BasicAttack; it aims both the melee warning
    /// and the melee hit.
    /// </summary>
    private Vector3 attackDir;
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;
    private UI_AOEWarning_RangeAttackLine rangedAttackWarningObject;
    
    /// <summary>
    /// Only feeds the warning duration; the fall itself runs on fallingTimer.
    /// </summary>
    public void SetFlySmashFallTime(float time)
    {
        flySmashFallTime = time;
    }


    public bool IsAttacking { get; private set; } = false;
    /// <summary>
    /// The setter goes through the Network-prefixed property, so the flag reaches clients and
    /// Update can move the warning there.
    /// </summary>
    public bool IsFlyingSmashAttacking
    {
        get { return isFlyingSmashLanding; }
        private set { NetworkisFlyingSmashLanding = value; }
    }

    protected override void Update()
    {
        base.Update();
        
        if (isServer)
        {
            // Recomputes the landing spot every frame while the smash is active, so it keeps
            // tracking the target during the rise and the wait.
            if (IsFlyingSmashAttacking)
            {
                Vector2 dir = CurrentLookingPosition - (Vector2)transform.position;
                // The ray stops at the first tile in the way, so the landing spot stays on this
                // side of walls.
                int hitCount = Physics2D.RaycastNonAlloc(transform.position, dir.normalized, hits, dir.magnitude, CombatManager.TileLayerMask);
                float flyingDist = dir.magnitude;
                if (hitCount > 0)
                {
                    flyingDist = hits[0].distance;
                }
                // Example: a target 10 away with no wall lands at 7; a wall 4 away lands at 4.
                flyingDist = Mathf.Clamp(flyingDist, 0, maxDistance);
                NetworkflySmashLandingPos = (Vector2)transform.position + dir.normalized*flyingDist;
            }
            // Rising: bleeds off any external push while airborne and pulls the body up toward
            // targetHeight.
            if (flyPhase == 1) // 상승
            {
                if (!TopdownRigidbody.IsGrounded)
                {
                    TopdownRigidbody.SetExternalForce(Vector3.MoveTowards(TopdownRigidbody.ExternalForce, Vector3.zero, TopdownRigidbody.ExternalForceDrag * Time.deltaTime));
                }
                float height = TopdownRigidbody.YPosition;
                float moveHeight = targetHeight - height;
                if (height < targetHeight)
                {
                    // Velocity is half the remaining height, so the climb slows as it nears the
                    // top: at height 1 and target 5 it is 2, at 4 it is 0.5.
                    TopdownRigidbody.SetGravityVelocity(moveHeight* 0.5f);
                }
            }else if (flyPhase == 2) // 하강 대기
            {
                // When the delay ends, the fall starts, attackPhase becomes Fire, and the
                // horizontal travel to the landing spot is fixed.
                if (delayFallTimer.Update(Time.deltaTime))
                {
                    NetworkflyPhase = 3;
                    attackPhase = EMonsterAttackPhase.Fire;
                    flySmashMoveDelta = flySmashLandingPos - (Vector2)transform.position;
                }
            }else if (flyPhase == 3)
            {
                fallingTimer.AddTimer(Time.deltaTime);
                // Height drops in proportion to Ratio: with fallStartHeight 5 and Ratio 0.5 the
                // body is at 2.5.
                TopdownRigidbody.YPosition = fallStartHeight * (1 - fallingTimer.Ratio);
                // Each frame moves the share dt / time of the whole offset: with time 0.2 and a
                // 0.02 frame, that is a tenth of flySmashMoveDelta.
                TopdownRigidbody.RequestMove(Time.deltaTime / fallingTimer.time * flySmashMoveDelta);

                // Called with zero after AddTimer has advanced the timer, so this step adds no
                // further time.
                if (fallingTimer.Update(0))
                {
                    // The smash damage is created at the landed position, and then phase 0 ends
                    // the flight.
                    flyingSmashFireData.CreateAttack(EDamageFromType.DirectAttack,RequestStandardDamage(), "BasicAttack", false, this,
                        transform.position, transform.position, 0, null, null, 1f, null, false, 0f, 1f, 0);
                    NetworkflyPhase = 0;
                    RpcFlyingSmashLanding();
                    RpcRemoveWarning();
                    // Restores the gravity that StartFlyAnimation set to zero, and snaps height to
                    // the ground.
                    TopdownRigidbody.SetGravityScale(1f);

                    TopdownRigidbody.YPosition = 0;
                }
            }
        }

        // Skipped during the fall, so the warning stays where the fall was aimed while
        // flySmashLandingPos keeps moving.
        if (IsFlyingSmashAttacking && currentWarning && flyPhase != 3)
        {
            currentWarning.transform.position = flySmashLandingPos;
        }

        if (shoulder)
        {
            // Runs on every instance, so the shoulder always points toward CurrentLookingPosition.
            float lookingAngle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, lookingAngle);
        }
    }
    [ClientRpc]
    public void RpcFlyingSmashLanding()
    {
        // Releases the FLYINGSMASH_FALLING state into the smash animation, then shakes the camera
        // at the impact point.
        flyingSmashLandingAnimationTrigger.SetValue(true);
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, Vector3.up * 0.3f, 0.5f, 1f);
    }

    [ClientRpc]
    public void RpcRemoveWarning()
    {
        // Despawns every warning this unit may hold, so a landing leaves none behind.
        if (currentWarning)
        {
            currentWarning.Despawn();
            currentWarning = null;
        }

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        if (fireData && attackPoint)
        {
            fireData.DrawGizmos(attackPoint.position);
        }
    }
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        // Each attack enters from IDLE or MOVE when CurrentState matches. The flying smash chains
        // START, FLYING, FALLING and SMASH, where only FALLING waits on the landing trigger.
        List<FSMTransitionMetadata> metalist = base.SetAnimationTransition();
        metalist.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(()=> IsAvailableMoveByInput), false));
        metalist.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(()=> IsAvailableMoveByInput == false), false));
        
        
        
        metalist.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => CurrentState == EState.Attack), false));
        metalist.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => CurrentState == EState.Attack), false));
        metalist.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
        
        
        metalist.Add(new FSMTransitionMetadata("MOVE", "SHOCKWAVE", new FSMTransitionCriteria(() => CurrentState == EState.ShockWave), false));
        metalist.Add(new FSMTransitionMetadata("IDLE", "SHOCKWAVE", new FSMTransitionCriteria(() => CurrentState == EState.ShockWave), false));
        metalist.Add(new FSMTransitionMetadata("SHOCKWAVE", "IDLE", new FSMTransitionCriteria(() => true), true));
        
        
        metalist.Add(new FSMTransitionMetadata("MOVE", "FLYINGSMASH_START", new FSMTransitionCriteria(()=> CurrentState == EState.FlyingSmash), false));
        metalist.Add(new FSMTransitionMetadata("IDLE", "FLYINGSMASH_START", new FSMTransitionCriteria(()=> CurrentState == EState.FlyingSmash), false));
        metalist.Add(new FSMTransitionMetadata("FLYINGSMASH_START", "FLYINGSMASH_FLYING", new FSMTransitionCriteria(()=> true), true));
        // Leaves the flying animation once the server has set phase 2 in FlyingSmash_Fall.
        metalist.Add(new FSMTransitionMetadata("FLYINGSMASH_FLYING", "FLYINGSMASH_FALLING", new FSMTransitionCriteria(()=> flyPhase == 2), false));
        metalist.Add(new FSMTransitionMetadata("FLYINGSMASH_FALLING", "FLYINGSMASH_SMASH", new FSMTransitionCriteria(flyingSmashLandingAnimationTrigger.IsTriggered), false));
        metalist.Add(new FSMTransitionMetadata("FLYINGSMASH_SMASH", "IDLE", new FSMTransitionCriteria(()=> true), true));
        return metalist;
    }

    public override void OnStartHitFeedback(int hitLevel)
    {
        base.OnStartHitFeedback(hitLevel);

        // Fire is closed first, then EndAttackAnimation resets attackPhase, movement and flight,
        // so a hit interrupts any attack.
        EndFireAnimation();
        EndAttackAnimation();
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        EndAttackAnimation();
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        // Clears a pending landing trigger, so a cancelled smash cannot fire the smash animation
        // on the next attempt.
        this.flyingSmashLandingAnimationTrigger.SetValue(false);
        if (CurrentState != EState.Idle)
        {
            CurrentState = EState.Idle;
        }
    }

    public void BasicAttack()
    {
        if (IsAttacking == false)
        {
            // IsAttacking guards re-entry: a second call during any attack does nothing.
            IsAttacking = true;
            attackPhase = EMonsterAttackPhase.Ready;
            CanMove = false;
            RpcBasicAttack();
            // The same vector goes to the warning RPC and to BeginFireAnimation, so the warning
            // and the hit share one direction.
            attackDir = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3f;
            steeringSpeed = 0f;

            // The warning length is the dash distance plus half the projectile length, and its
            // width is the projectile width; a dash of 2 with size (1.5, 2) gives (1.5, 3).
            Vector2 attackArea = new Vector2(0, fireData.CalculateAttackDashDistance());
            float attackDirAngle = BratavexUtility.GetAngleFromVector(attackDir);
            Vector2 projectileSize = fireData.GetProjectileSize(attackDirAngle);
            attackArea.x += projectileSize.x;
            attackArea.y += projectileSize.y * 0.5f;
            if (showAttackWarning)
            {
                RpcCreateAttackWarning(attackDir, attackArea);
            }
        }
    }

    [ClientRpc]
    public void RpcBasicAttack()
    {
        CurrentState = EState.Attack;
    }

    public void Shockwave()
    {
        // Same entry as BasicAttack, but with no aim vector; the shockwave aims at
        // CurrentLookingPosition when it fires.
        if (IsAttacking == false)
        {
            IsAttacking = true;
            attackPhase = EMonsterAttackPhase.Ready;
            CanMove = false;
            RpcShockwave();
            steeringSpeed = 0f;
            if (showAttackWarning)
            {
                RpcCreateRangedAttackWarning();
            }
        }
    }

    [ClientRpc]
    public void RpcShockwave()
    {
        CurrentState = EState.ShockWave;
    }

    public void FlyingSmash()
    {
        // Only the server picks the landing spot and starts the flight; clients follow through
        // RPCs and SyncVars.
        if (!isServer)
        {
            return;
        }
        if (IsAttacking == false)
        {
            IsAttacking = true;
            CanMove = false;
            IsFlyingSmashAttacking = true;
            // Matched by RemoveStaggerResist(100) in EndAttackAnimation, which runs only while
            // IsFlyingSmashAttacking is set, so the resist is removed once.
            AddStaggerResist(100);
            Vector2 dir = CurrentLookingPosition - (Vector2)transform.position;
            int hitCount = Physics2D.RaycastNonAlloc(transform.position, dir.normalized, hits, dir.magnitude, CombatManager.TileLayerMask);
            float flyingDist = dir.magnitude;
            if (hitCount > 0)
            {
                flyingDist = hits[0].distance;
            }
            flyingDist = Mathf.Clamp(flyingDist, 0, maxDistance);
            // Same raycast and clamp as in Update, so the landing spot exists before the warning
            // RPC is sent.
            NetworkflySmashLandingPos = transform.position + (Vector3)dir.normalized * flyingDist;
            RpcFlyingSmash();
            if (showAttackWarning)
            {
                RpcCreateFlyingSmashAOE();
            }
        }
    }

    [ClientRpc]
    public void RpcFlyingSmash()
    {
        CurrentState = EState.FlyingSmash;
    }

    public void FlyingSmash_Fall()
    {
        // Acts only on the server and only during a smash; phase 2 starts the delay timer counted
        // in Update.
        if (isServer)
        {
            if (IsFlyingSmashAttacking)
            {
                attackPhase = EMonsterAttackPhase.Ready;
            
                NetworkflyPhase = 2;
                steeringSpeed = 0f;
                // Captured here, after the rise, so the fall starts from the height actually
                // reached.
                fallStartHeight = TopdownRigidbody.YPosition;
            }
        }
    }

    [ClientRpc]
    public void RpcCreateFlyingSmashAOE()
    {
        // Shown when there is no CombatManager or when it allows warnings for this unit; any old
        // warning is despawned first so only one exists.
        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            if (currentWarning)
            {
                currentWarning.Despawn();
                currentWarning = null;
            }

            // The warning lasts through the delay and the fall; Update keeps moving it to the
            // latest landing spot until the fall starts.
            currentWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(flySmashLandingPos,flyingSmashFireData.GetProjectileSize(0), 0, flySmashFallTime + delayFallTimer.time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }

    public void EndAttackAnimation()
    {
        if (CurrentState != EState.Idle)
        {
            CurrentState = EState.Idle;
        }
        // The IsAttacking check keeps movement and phase from being reset twice when
        // EndAttackAnimation runs again.
        if (IsAttacking)
        {
            IsAttacking = false;
            attackPhase = EMonsterAttackPhase.None;
            CanMove = true;
            steeringSpeed = 1f;
        }
        if (isServer)
        {
            if (IsFlyingSmashAttacking)
            {
                RemoveStaggerResist(100);
                IsFlyingSmashAttacking = false;
            }

            RpcDespawnWarning();
            // Ending mid-flight restores gravity and phase 0; unlike a normal landing, YPosition
            // is left unchanged.
            if (flyPhase > 0)
            {
                TopdownRigidbody.SetGravityScale(1f);
                NetworkflyPhase = 0;
            }
        }
    }

    [ClientRpc]
    public void RpcDespawnWarning()
    {
        if (currentWarning)
        {
            currentWarning.Despawn();
            currentWarning = null;
        }

        if (attackWarningObject)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }
        if (rangedAttackWarningObject)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }

    }
    
    
    public void BeginFireAnimation()
    {
        // Acts only when attackPhase is Ready, and moves it to Fire, so a second call in the same
        // swing creates no second hit.
        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;

            if (isServer)
            {
                // The hit travels from attackPoint toward attackPoint plus attackDir, three units
                // along the aim.
                fireData.CreateAttack(EDamageFromType.DirectAttack,RequestStandardDamage(), "BasicAttack", false, this,
                    attackPoint.position, attackPoint.position + attackDir, 0, null, null, 1f, null, false, 0f, 1f, 0);
            }
        }
    }

    public void EndFireAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Fire)
        { 
            attackPhase = EMonsterAttackPhase.EndOfAttack;
        }
    }

    public void FireShockwaveAnimation()
    {
        if (attackPhase == EMonsterAttackPhase.Ready)
        {
            attackPhase = EMonsterAttackPhase.Fire;
            if (isServer)
            {
                shockwaveFireData.CreateAttack(EDamageFromType.DirectAttack,RequestStandardDamage(), "BasicAttack", false, this,
                    transform.position, CurrentLookingPosition, 0, null, null, 1f, null, false, 0f, 1f, 0);
            }
        }
    }

    public void StartFlyAnimation()
    {
        if (IsAttacking == false)
        {
            return;
        }

        // Returns unless a flying smash is under way, so the rise cannot start on its own.
        if (IsFlyingSmashAttacking == false)
        {
            return;
        }

        if (isServer)
        {
            NetworkflyPhase = 1;
            // Gravity is zeroed so the phase 1 velocity lifts the body; EndAttackAnimation or the
            // landing restores it to 1.
            TopdownRigidbody.SetGravityScale(0);
            flyStartFireData.CreateAttack(EDamageFromType.DirectAttack,0, null, false, this,
                transform.position,  transform.position, 0, null, null, 1f, null, false, 0f, 1f, 0);
        }
        // Runs on every instance that reaches this point, not only the server, so the take-off
        // shake is seen locally.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position,EShakeCameraType.Impact, Vector3.up * 0.1f, 0.2f, 1f);
    }

    [ClientRpc]
    void RpcCreateAttackWarning(Vector2 attackDir, Vector2 attackArea)
    {
        // Any earlier melee warning is despawned first, even when the new one is hidden.
        if (attackWarningObject != null)
        {
            attackWarningObject.Despawn();
            attackWarningObject = null;
        }

        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float attackDirAngle = BratavexUtility.GetAngleFromVector(attackDir);
            attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackArea, 
                attackDirAngle, attackWarningTime, 
                0.5f,
                AOEWarningFactory.HostileWarningColor);
            
        }
    }

    [ClientRpc]
    void RpcCreateRangedAttackWarning()
    {
        if (rangedAttackWarningObject != null)
        {
            rangedAttackWarningObject.Despawn();
            rangedAttackWarningObject = null;
        }
        

        if (CombatManager.Instance == false || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            Vector2 dir = CurrentLookingPosition - (Vector2)transform.position;
            // The line covers 4 units from the unit toward its target, whatever the distance.
            dir = dir.normalized * 4f;
            rangedAttackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, ((Vector2)transform.position+dir), AOEWarningFactory.HostileWarningColor, rangedAttackWarningTime);
        }
    }
}
