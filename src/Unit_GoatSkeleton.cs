/*
 * Runs an enemy with four actions: a strike, a line charge, a leap and stomp, and a shout.
 * Server-side starter methods pick an angle, lock movement and send a ClientRpc that sets
 * CurrentAction and draws a warning. The animation FSM changes state by reading CurrentAction,
 * chargedAttackCollision and grounding. Animation events then spawn hitboxes on the server, play
 * effects on every peer and reset CurrentAction to None. Update turns the shoulder, drives and
 * ends the charge, and carries the leap while airborne. Each starter returns early unless
 * CurrentAction is None, so only one action runs at a time, and OnRpcCancelCurrentAction clears
 * them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Mirror;

public class Unit_GoatSkeleton : UnitAvatar
{
    public enum ECurrentAction : int
    {
        None,
        BasicAttack,
        ChargedAttack,
        JumpAttack,
        Shout,
    }
    /// <summary>
    /// Written only by the ClientRpcs and the animation end events. The FSM criteria and every
    /// starter's guard read it.
    /// </summary>
    public ECurrentAction CurrentAction { get; private set; } = ECurrentAction.None;
    /// <summary>
    /// Angle in degrees, written by BasicAttack and ChargedAttack and synced to peers; Update reads
    /// it for the charge direction. The short cast truncates, so 37.8 becomes 37.
    /// </summary>
    [SyncVar] public short attackAngle;
    [Header("Attack Point")]
    public WeaponShoulder shoulder;
    public Transform attackPoint;
    [Header("Basic Attack")]
    public NewWeaponFireData basicAttackFireData;
    /// <summary>
    /// Filled by the CreateAttack callback in Animation_BasicAttack_StartFire and removed by
    /// Animation_BasicAttack_StopFire.
    /// </summary>
    ProjectileBase currentBasicAttack;
    [Header("Charged Attack")]
    public NewWeaponFireData chargedFireData;
    public float chargedAttackSpeed = 14f;
    /// <summary>
    /// Caps the charge's duration and also sizes its warning: 14 speed × 1.5 time gives a 21-unit
    /// line.
    /// </summary>
    public Timer chargeMoveTimer = new Timer(1.5f);
    /// <summary>
    /// True from Animation_ChargedAttack_MoveStart until the charge ends or is cancelled. While
    /// true, Update moves the unit, and the FSM uses it to go from READY to CHARGING and from
    /// CHARGING to END.
    /// </summary>
    bool chargedAttackCollision;
    /// <summary>
    /// Cleared at the start of every charge and passed into chargedFireData.CreateAttack.
    /// </summary>
    List<CombatBehaviour> sharedChargeTarget = new List<CombatBehaviour>();
    ProjectileBase currentChargedAttack;
    /// <summary>
    /// Seconds of tile-wall contact during a charge; once it passes 0.08 the charge ends.
    /// </summary>
    float wallHitTimer;
    public Timer chargingSilhouetteTimer = new Timer(0.2f);
    public Timer chargingDustFxTimer = new Timer(0.25f);
    /// <summary>
    /// One prefab per direction sector; the array length sets the sector width.
    /// </summary>
    public GameObject[] chargingDustFxPrefabsByDirection = new GameObject[0];

    [Header("Jump Attack")]
    public NewWeaponFireData beginJumpData;
    public NewWeaponFireData jumpFireData;
    public Transform stompAttackPoint;
    public GameObject stompAttackFxPrefab;
    /// <summary>
    /// Full offset from the stomp point to the target, set once per leap in JumpAttack.
    /// </summary>
    Vector3 jumpAttackStompVeclocity;
    /// <summary>
    /// Each airborne frame moves deltaTime/stompArriveTime of the offset, so an unobstructed leap
    /// covers it in 1.2 s of airtime.
    /// </summary>
    public float stompArriveTime = 1.2f;
    public GameObject stompShockwaveBulletPrefab;
    Trigger jumpAttackAnimTrigger = new Trigger();

    [Header("Shout")]
    public NewWeaponFireData shoutFireData;

    /// <summary>
    /// Warning handles are kept so that a cancel or the end of a charge can despawn them early.
    /// </summary>
    UI_AOEWarning_MeleeAttackLine basicAttackWarningObject;
    UI_AOEWarning_MeleeAttackLine chargedAttackWarningObject;
    [Header("공격 경고")]
    public float basicAttackWarningTime = 0.5f;
    protected override void Update()
    {
        base.Update();

        if(shoulder)
        {
            float angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);
            shoulder.transform.eulerAngles = new Vector3(0, 0, angle);
        }

        if(chargedAttackCollision)
        {
            Vector2 attackDir = BratavexUtility.GetVector2FromAngle(attackAngle);
            // Only contacts whose collision layer equals the tile layer count as walls.
            if (TopdownRigidbody.collisions.collisionLayer == CombatManager.TileLayer)
            {
                if (TopdownRigidbody.collisions.left || TopdownRigidbody.collisions.right || TopdownRigidbody.collisions.above || TopdownRigidbody.collisions.below)
                {
                    // When empowered the unit never damages itself on a wall; contact only adds up
                    // until the 0.08 s limit ends the charge.
                    if (HasEnhancedMiniBossBonus)
                        wallHitTimer += Time.deltaTime;
                    else if (chargeMoveTimer.GetTimer() < 0.25f)
                    {
                        if(isServer)
                        {
                            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, attackDir * 0.2f, 0.2f);
                            ApplyDamage(DamageInstance.GetDamage(null, "BasicAttack", transform.position, uint.MaxValue, 20, EDamageType.Slice, EDamageFromType.DirectAttack, -attackDir, 500, 10));
                        }
                    }
                    else
                        wallHitTimer += Time.deltaTime;
                }
            }

            // Only the peer with transform authority moves the body, at chargedAttackSpeed units
            // per second along the synced angle.
            if (transformAuthority)
                TopdownRigidbody.RequestMove(chargedAttackSpeed * Time.deltaTime * attackDir);

            // Ends on timer expiry or wall contact and resets the timer and wall time for the next
            // charge. CurrentAction stays ChargedAttack until Animation_ChargedAttack_End;
            // meanwhile the cleared flag lets the FSM enter CHARGEDATTACK_END.
            if (chargeMoveTimer.Update(Time.deltaTime) || wallHitTimer > 0.08f)
            {
                chargedAttackCollision = false;
                if(currentChargedAttack)
                {
                    currentChargedAttack.Despawn();
                    currentChargedAttack = null;
                }
                attackPhase = EMonsterAttackPhase.EndOfAttack;
                wallHitTimer = 0;
                chargeMoveTimer.SetTimer(0);
                if(chargedAttackWarningObject)
                {
                    chargedAttackWarningObject.Despawn();
                    chargedAttackWarningObject = null;
                }
            }

            // Leaves an afterimage of the current body sprite every 0.2 s.
            if (chargingSilhouetteTimer.Update(Time.deltaTime))
            {
                var fx = SilhouetteFx.Pool.Spawn(transform.position);
                fx.SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
            }

            if (chargingDustFxTimer.Update(Time.deltaTime))
            {
                // With 8 prefabs the sectors are 45°, and adding half a sector centres each prefab
                // on its direction. At 100°: 122.5/45 gives index 2. At 350°: 372.5/45 is 8.27,
                // which is out of range and wraps to 0.
                float angleDeletas = 360f / chargingDustFxPrefabsByDirection.Length;
                float angle = BratavexUtility.GetAngleFromVector(attackDir) + angleDeletas * 0.5f;
                // A negative angle is wrapped: -10 becomes 12.5 and selects index 0.
                if (angle < 0)
                    angle += 360f;
                var index = Mathf.FloorToInt(angle / angleDeletas);
                if (index >= chargingDustFxPrefabsByDirection.Length)
                    index = 0;

                SpriteFx.Pool.Spawn(chargingDustFxPrefabsByDirection[index], transform.position + (Vector3)Random.insideUnitCircle * 0.2f);
            }
        }

        if(CurrentAction == ECurrentAction.JumpAttack)
        {
            // The leap moves the unit only while it is airborne. Landing sends the FSM from
            // JUMPING to END.
            if(!TopdownRigidbody.IsGrounded)
            {
                if(transformAuthority)
                    TopdownRigidbody.RequestMove(Time.deltaTime / stompArriveTime * jumpAttackStompVeclocity);
            }
        }
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (attackPoint)
        {
            if (basicAttackFireData)
            {
                basicAttackFireData.DrawGizmos(attackPoint.position);
            }
            if(jumpFireData)
                jumpFireData.DrawGizmos(attackPoint.position);
        }
        // Drawn from the body position, with no null check, unlike the guarded attack-point gizmos
        // above.
        chargedFireData.DrawGizmos(transform.position);
    }

    /// <summary>
    /// Attack states are entered from IDLE or MOVE when CurrentAction names them. The charge leaves
    /// its middle states only as chargedAttackCollision flips, and the leap only on grounding.
    /// States that leave with an always-true criterion pass an extra true argument.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var transition = base.SetAnimationTransition();
        transition.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => IsAvailableMoveByInput)));
        transition.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => !IsAvailableMoveByInput)));

        transition.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.BasicAttack)));
        transition.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.BasicAttack)));
        transition.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

        transition.Add(new FSMTransitionMetadata("IDLE", "CHARGEDATTACK_READY", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.ChargedAttack)));
        transition.Add(new FSMTransitionMetadata("MOVE", "CHARGEDATTACK_READY", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.ChargedAttack)));
        transition.Add(new FSMTransitionMetadata("CHARGEDATTACK_READY", "CHARGEDATTACK_CHARGING", new FSMTransitionCriteria(() => chargedAttackCollision)));
        transition.Add(new FSMTransitionMetadata("CHARGEDATTACK_CHARGING", "CHARGEDATTACK_END", new FSMTransitionCriteria(() => !chargedAttackCollision)));
        transition.Add(new FSMTransitionMetadata("CHARGEDATTACK_END", "IDLE", new FSMTransitionCriteria(() => true), true));

        transition.Add(new FSMTransitionMetadata("MOVE", "JUMPATTACK_BEGIN", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.JumpAttack)));
        transition.Add(new FSMTransitionMetadata("IDLE", "JUMPATTACK_BEGIN", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.JumpAttack)));
        transition.Add(new FSMTransitionMetadata("JUMPATTACK_BEGIN", "JUMPATTACK_JUMPING", new FSMTransitionCriteria(() => true), true));
        transition.Add(new FSMTransitionMetadata("JUMPATTACK_JUMPING", "JUMPATTACK_END", new FSMTransitionCriteria(() => TopdownRigidbody.IsGrounded)));
        transition.Add(new FSMTransitionMetadata("JUMPATTACK_END", "IDLE", new FSMTransitionCriteria(() => true), true));

        transition.Add(new FSMTransitionMetadata("IDLE", "SHOUT", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.Shout)));
        transition.Add(new FSMTransitionMetadata("MOVE", "SHOUT", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.Shout)));
        transition.Add(new FSMTransitionMetadata("SHOUT", "IDLE", new FSMTransitionCriteria(() => true), true));

        return transition;
    }

    /// <summary>
    /// Resets every action whatever was running. Each end method acts only when CurrentAction
    /// matches, so calling them all ends just the action in progress.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        if(basicAttackWarningObject)
        {
            basicAttackWarningObject.Despawn();
            basicAttackWarningObject = null;
        }

        if (chargedAttackWarningObject)
        {
            chargedAttackWarningObject.Despawn();
            chargedAttackWarningObject = null;
        }
        chargeMoveTimer.SetTimer(0);

        Animation_BasicAttack_StopFire();
        Animation_BasicAttack_End();

        Animation_ChargedAttack_End();
        if(currentChargedAttack)
        {
            currentChargedAttack.Despawn();
            currentChargedAttack = null;
        }
        chargedAttackCollision = false;
        wallHitTimer = 0;
        chargeMoveTimer.SetTimer(0);
        
        Animation_JumpAttack_End();

        Animation_Shout_End();
    }

    /// <summary>
    /// Server entry point: stops and locks movement, then lets the Rpc set the action on the peers.
    /// </summary>
    public void Shout()
    {
        if (CurrentAction != ECurrentAction.None)
            return;

        Stop();
        CanMove = false;
        steeringSpeed = 0;
        RpcShout();
    }

    [ClientRpc]
    void RpcShout()
    {
        CurrentAction = ECurrentAction.Shout;
    }

    public void BasicAttack()
    {
        if (CurrentAction != ECurrentAction.None)
            return;
        Stop();
        CanMove = false;
        steeringSpeed = 0;

        // y starts as the dash distance. Example: dash 2 and projectile size (1.5, 2) give an area
        // of (1.5, 3), the width plus the dash and half the length.
        var attackArea = new Vector2(0, basicAttackFireData.CalculateAttackDashDistance());
        // Only the direction matters here, so the vector is left unscaled.
        var toDirection = (CurrentLookingPosition - (Vector2)transform.position).normalized;
        attackAngle = (short)BratavexUtility.GetAngleFromVector(toDirection);
        var projectileSize = basicAttackFireData.GetProjectileSize(attackAngle);
        attackArea.x += projectileSize.x;
        attackArea.y += projectileSize.y * 0.5f;
        RpcBasicAttack(attackArea, attackAngle);
    }

    [ClientRpc]
    void RpcBasicAttack(Vector2 attackArea, short attackAngle)
    {
        CurrentAction = ECurrentAction.BasicAttack;
        attackPhase = EMonsterAttackPhase.Ready;

        // The warning is shown when there is no CombatManager or when it allows warnings for this
        // unit.
        if(!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            basicAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(attackPoint.position, attackArea, attackAngle, basicAttackWarningTime, 0.5f, AOEWarningFactory.HostileWarningColor);
    }
    public void ChargedAttack()
    {
        if (CurrentAction != ECurrentAction.None)
            return;
        Stop();
        CanMove = false;
        steeringSpeed = 0;

        sharedChargeTarget.Clear();

        var toDirection = CurrentLookingPosition - (Vector2)transform.position;
        attackAngle = (short)BratavexUtility.GetAngleFromVector(toDirection);
        // The width comes from the projectile and the length is speed × charge time, so the
        // defaults give a 21-unit line.
        var attackArea = new Vector2(chargedFireData.GetProjectileSize(attackAngle).x, chargedAttackSpeed * chargeMoveTimer.time);
        RpcChargedAttack(attackArea, attackAngle);
    }

    [ClientRpc]
    void RpcChargedAttack(Vector2 area, short attackAngle)
    {
        CurrentAction = ECurrentAction.ChargedAttack;
        attackPhase = EMonsterAttackPhase.Ready;

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            chargedAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, area, attackAngle, 0.5f, chargeMoveTimer.time, AOEWarningFactory.HostileWarningColor);
    }

    public void JumpAttack(Vector3 targetPosition)
    {
        if (CurrentAction != ECurrentAction.None)
            return;
        Stop();
        CanMove = false;
        steeringSpeed = 0;

        // Measured from stompAttackPoint, not from the transform, so the stomp point is what lands
        // on the target.
        jumpAttackStompVeclocity = targetPosition - stompAttackPoint.position;

        RpcJumpAttackBegin(targetPosition);
    }

    [ClientRpc]
    void RpcJumpAttackBegin(Vector3 targetPosition)
    {
        CurrentAction = ECurrentAction.JumpAttack;

        attackPhase = EMonsterAttackPhase.Ready;
        // The warning sits on the target, sized by jumpFireData, and lasts 1.5 × stompArriveTime =
        // 1.8 s. It is not stored, so a cancel leaves it to expire.
        if(!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
            AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(targetPosition, jumpFireData.GetProjectileSize(), 0, stompArriveTime * 1.5f, 0.5f, AOEWarningFactory.HostileWarningColor);
    }
    #region Animation Event
    /// <summary>
    /// Runs on every peer to clear the action. Only the server restores movement, because the
    /// starters lock it there.
    /// </summary>
    public void Animation_BasicAttack_End()
    {
        if(CurrentAction == ECurrentAction.BasicAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    public void Animation_BasicAttack_StartFire()
    {
        if (isServer)
        {
            // Aims 5 units along the synced angle and keeps the spawned projectile so StopFire can
            // destroy it.
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, attackPoint.position, attackPoint.position + BratavexUtility.GetVector3FromAngle(attackAngle) * 5f, 0, (idx, obj) => currentBasicAttack = obj);
        }
    }

    public void Animation_BasicAttack_StopFire()
    {
        if(currentBasicAttack)
        {
            currentBasicAttack.DestroySelf(false);
            currentBasicAttack = null;
        }
    }

    public void Animation_ChargedAttack_End()
    {
        if(CurrentAction == ECurrentAction.ChargedAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    /// <summary>
    /// Runs on every peer so that each Update sees the flag. The hitbox is spawned only on the
    /// server and is aimed at CurrentLookingPosition rather than attackAngle.
    /// </summary>
    public void Animation_ChargedAttack_MoveStart()
    {
        chargedAttackCollision = true;
        if(isServer)
        {
            chargedFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0, (idx, obj) => currentChargedAttack = obj, sharedChargeTarget);
        }
        attackPhase = EMonsterAttackPhase.Fire;
    }

    public void Animation_JumpAttack_End()
    {
        if(CurrentAction == ECurrentAction.JumpAttack)
        {
            CurrentAction = ECurrentAction.None;
            attackPhase = EMonsterAttackPhase.None;
            if (isServer)
            {
                CanMove = true;
                steeringSpeed = 1f;
            }
        }
    }

    public void Animation_JumpAttack_Jump()
    {
        if(isServer)
        {
            // Launches the unit with an upward gravity velocity of 14, and a beginJumpData attack
            // fires at takeoff.
            TopdownRigidbody.SetGravityVelocity(14f);
            beginJumpData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0);
        }
    }

    public void Animation_JumpAttack_Stomp()
    {
        if(isServer)
        {
            // Empowered stomp: 1.5× damage plus six bullets at 60° steps (0, 60 … 300), each aimed
            // 5 units out from the stomp point.
            if (HasEnhancedMiniBossBonus)
            {
                jumpFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage() * 1.5f, "BasicAttack", false, this, stompAttackPoint.position, stompAttackPoint.position, 0);

                for(int i = 0; i < 6; i++)
                {
                    if (stompShockwaveBulletPrefab)
                    {
                        var bullet = Bullet.Pool.Spawn(stompShockwaveBulletPrefab, stompAttackPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, stompAttackPoint.position, stompAttackPoint.position + BratavexUtility.GetVector3FromAngle(60f * i) * 5f);
                    }
                }
            }
            else
                jumpFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, stompAttackPoint.position, stompAttackPoint.position, 0);
        }

        // Shake and dust play on every peer. The phase becomes EndOfAttack while the action stays
        // JumpAttack until Animation_JumpAttack_End.
        GameCamera.Instance.targetTracker.CreateCameraShaking(stompAttackPoint.position, EShakeCameraType.Impact, Vector2.up * 1f, 0.6f);
        SpriteFx.Pool.Spawn(stompAttackFxPrefab, stompAttackPoint.position);

        attackPhase = EMonsterAttackPhase.EndOfAttack;
    }

    /// <summary>
    /// Unlike the other end events, this restores movement on every peer and leaves attackPhase as
    /// it is.
    /// </summary>
    public void Animation_Shout_End()
    {
        if(CurrentAction == ECurrentAction.Shout)
        {
            CurrentAction = ECurrentAction.None;
            CanMove = true;
            steeringSpeed = 1;
        }
    }

    public void Animation_Shout_Attack()
    {
        // The distortion is guarded against a missing camera, although the shake in
        // Animation_Shout_Shake is not.
        if (GameCamera.Instance)
        {
            GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        }

        if (isServer)
        {
            shoutFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition, 0);
            // Super armor equal to a quarter of MaxHp; for example, MaxHp 400 gives 100.
            TurnOnSuperArmor(MaxHp * 0.25f);
        }
    }

    public void Animation_Shout_Shake()
    {
        // Each call shakes in a new random direction, with a magnitude of 0.125 for 0.2.
        GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Continous, Random.insideUnitCircle.normalized * 0.125f, 0.2f);
    }
    #endregion
}
