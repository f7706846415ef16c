/*
 * An enemy unit whose server-side attack aims at a point, throws a chair toward it and then chases
 * that chair with a damaging hitbox until it catches up. Attack sets the target and shows a line
 * warning, Fire spawns the chair, StartCharge turns on the charge, and Update steers toward the
 * chair until EndAttackAnimation clears everything. The chair target, chair position and throw and
 * charge flags are SyncVars, so clients can run the warnings, afterimages and two animators from
 * the server's state. On death, the fragment effects are placed using the last synced chair
 * position.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_LibraryGhost_Melee : UnitAvatar
{
    public GameObject chairPrefab;
    /// <summary>
    /// Server-side handle to the thrown chair. While it exists, Update copies its position into
    /// chairPos, and EndAttackAnimation destroys it.
    /// </summary>
    private LibraryGhostChair curChair;

    [SyncVar]
    public bool isThrow;
    public bool NetworkisThrow { get => isThrow; set => isThrow = value; }

    [SyncVar]
    public Vector2 chairTargetPos = Vector2.zero;
    public Vector2 NetworkchairTargetPos { get => chairTargetPos; set => chairTargetPos = value; }
    [SyncVar]
    public Vector2 chairPos = Vector2.zero;
    public Vector2 NetworkchairPos { get => chairPos; set => chairPos = value; }
    [Header("Charge")] 
    public MeleeCollision collisionPrefab;
    /// <summary>
    /// Hitbox spawned by StartCharge. EndAttackAnimation is the only place that despawns it.
    /// </summary>
    private MeleeCollision curCollision;

    [SyncVar]
    public bool isCharging;
    public bool NetworkisCharging { get => isCharging; set => isCharging = value; }
    
    
    private UI_AOEWarning_MeleeAttackLine warningInstance;
    private UI_AOEWarning_RangeAttackLine warningInstance_Range;
    

    public bool IsAttacking { get; private set; } = false;
    public Animator2D_Basic unlitAnimator;

    protected override void Update()
    {
        base.Update();
        if (isServer)
        {
            if (curChair)
            {
                // Written every server frame so clients always have the chair's latest spot, which
                // DieClientside relies on.
                NetworkchairPos = curChair.transform.position;
            }
            else
            {
                NetworkchairPos = this.transform.position;
            }
        }

        // isCharging is synced, so every client spawns the afterimages, paced by
        // silhouetteFxTimer. Only the server moves the body.
        if (isCharging)
        {
            if (silhouetteFxTimer.Update(Time.deltaTime))
            {
                SilhouetteFx.Pool.Spawn(this.transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.3f);
            }
            
            if (isServer)
            {
                var posDiff = chairPos - (Vector2)transform.position;
                // The charge ends within half a unit of the chair. If the chair is gone, chairPos
                // was just set to this unit's own position, so posDiff is zero and the charge ends
                // this same frame.
                if (posDiff.magnitude <= 0.5f)
                {
                    EndAttackAnimation();
                    return;
                }
                // Speed is frame-independent. At chargingSpeed 5 and 0.02 s per frame, each
                // request moves 0.1 units toward the chair.
                TopdownRigidbody.RequestMove(chargingSpeed * Time.deltaTime * posDiff.normalized);
                
                
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> transitions = base.SetAnimationTransition();
        //TRANSITIONS FROM "IDLE" STATE
        transitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            return IsAvailableMoveByInput;
        }), false));
        //TRANSITIONS FROM "MOVE" STATE
        transitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));
        
        // ATTACK
        transitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            return attackAnimationTrigger.IsTriggered();
        }), false));
        
        // Always-true criterion, so the main layer goes on to ATTACKCHARGE after ATTACK. It stays
        // there until the synced isCharging turns false.
        transitions.Add(new FSMTransitionMetadata("ATTACK", "ATTACKCHARGE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));
        
        transitions.Add(new FSMTransitionMetadata("ATTACKCHARGE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !isCharging;
        }), false));

        return transitions;
    }

    protected override void Start()
    {
        base.Start();
        
        // Second animator layer. It repeats the main layer's movement and attack states and adds
        // death and hit-reaction states.
        List<FSMTransitionMetadata> unlitTransitions = new List<FSMTransitionMetadata>();
        // Death can start from HITFEEDBACK or IDLE. DEADAIRBORNE and DEADFALL then swap on
        // grounded state, and DEADFALL returns to IDLE only when IsDead is false again.
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
        {
            return IsDead;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
        {
            return IsDead;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("DEADAIRBORNE", "DEADFALL", new FSMTransitionCriteria(() =>
        {
            return TopdownRigidbody.IsGrounded;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("DEADFALL", "DEADAIRBORNE", new FSMTransitionCriteria(() =>
        {
            return !TopdownRigidbody.IsGrounded;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("DEADFALL", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsDead;
        }), false));
        
        // Hit Feedback Transitions
        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "HITFEEDBACK", new FSMTransitionCriteria(() =>
        {
            return hitStuck;
        }), false));
        // A hit with stuck level above 1 sends the layer to AIRBORNE or FALL depending on
        // grounding. A level of 1 or less stays in HITFEEDBACK until hitStuck clears.
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "AIRBORNE", new FSMTransitionCriteria(() =>
        {
            return currentHitStuckLevel > 1 && !TopdownRigidbody.IsGrounded;
        }), false));
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "FALL", new FSMTransitionCriteria(() =>
        {
            return currentHitStuckLevel > 1 && TopdownRigidbody.IsGrounded;
        }), false));
        unlitTransitions.Add(new FSMTransitionMetadata("HITFEEDBACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !hitStuck;
        }), true));
        unlitTransitions.Add(new FSMTransitionMetadata("AIRBORNE", "FALL", new FSMTransitionCriteria(() =>
        {
            return TopdownRigidbody.IsGrounded;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("FALL", "AIRBORNE", new FSMTransitionCriteria(() =>
        {
            return !TopdownRigidbody.IsGrounded;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("AIRBORNE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !hitStuck;
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("FALL", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !hitStuck;
        }), false));
        
        //TRANSITIONS FROM "IDLE" STATE
        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() =>
        {
            return IsAvailableMoveByInput;
        }), false));
        //TRANSITIONS FROM "MOVE" STATE
        unlitTransitions.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;
        }), false));
        
        // ATTACK
        unlitTransitions.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() =>
        {
            // This layer starts its attack from the main animator's current state name, not from
            // attackAnimationTrigger, so the two layers enter ATTACK together.
            return TopdownActor.animator.CurrentStateName == "ATTACK";
        }), false));
        
        unlitTransitions.Add(new FSMTransitionMetadata("ATTACK", "ATTACKCHARGE", new FSMTransitionCriteria(() =>
        {
            return true;
        }), true));
        
        unlitTransitions.Add(new FSMTransitionMetadata("ATTACKCHARGE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !isCharging;
        }), false));


        unlitAnimator.SetTransition(unlitTransitions);
    }

    [ClientRpc]
    void RpcSetAttackAnimationTrigger()
    {
        attackAnimationTrigger.SetValue(true);
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Warnings are client-side objects, so they are despawned here on each client.
        // EndAttackAnimation below only acts on the server.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }
        if (warningInstance_Range != null)
        {
            warningInstance_Range.Despawn();
            warningInstance_Range = null;
        }
        
        EndAttackAnimation();
    }

    public void Attack()
    {
        // The IsAttacking guard ignores repeat calls until EndAttackAnimation clears the flag.
        if (IsAttacking is false)
        {
            IsAttacking = true;
            
            // Steering is set to zero on all clients for the whole attack and restored to 1 in
            // EndAttackAnimation.
            RpcSetSteeringSpeed(0f);
            RpcSetAttackAnimationTrigger();
            var distance = chirShotMaxDistance;
            var dir = CurrentLookingPosition - (Vector2)transform.position;
            // The throw is cut short at the first tile or pit collider. For example, with the
            // 7-unit maximum and a wall 4 units away, distance becomes 4.
            var hit = Physics2D.Raycast(transform.position, dir.normalized, chirShotMaxDistance, CombatManager.TileLayerMask | CombatManager.PitLayerMask);
            if (hit)
            {
                distance = (hit.point - (Vector2)transform.position).magnitude;
            }

            // Continuing that example, the target lands 3.9 units out, 0.1 short of the hit point.
            // If nothing is hit, it lands 6.9 units out.
            NetworkchairTargetPos = (Vector2)transform.position + dir.normalized * (distance- 0.1f);
            // The warning uses the full distance, not the 0.1-shortened target.
            RpcCreateRangeAttackWarning(distance, 0.4f);
        }
    }
    
    [ClientRpc]
    void RpcSetSteeringSpeed(float value)
    {
        steeringSpeed = value;
    }
    

    [ClientRpc]
    void RpcCreateAttackWarning(float length, float time)
    {
        // Any earlier melee warning is replaced so that only one exists per unit.
        if (warningInstance != null)
        {
            warningInstance.Despawn();
            warningInstance = null;
        }

        // Each client builds the warning from its own CurrentLookingPosition, not from the synced
        // chairTargetPos.
        var dir = CurrentLookingPosition - (Vector2)transform.position;
        // With no CombatManager present, the warning is always shown. Otherwise
        // CheckAttackWarningVisible decides.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            float angle = BratavexUtility.GetAngleFromVector(dir);
            // Width comes from the charge hitbox at this angle and length from the distance to the
            // target, so the warning matches the strip StartCharge will sweep.
            Vector2 size = new Vector2(collisionPrefab.GetSize(angle).x, length);
            warningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, size, angle, time, 0.5f, AOEWarningFactory.HostileWarningColor);
        }
    }
    
    [ClientRpc]
    void RpcCreateRangeAttackWarning(float length, float time)
    {
        if (warningInstance_Range != null)
        {
            warningInstance_Range.Despawn();
            warningInstance_Range = null;
        }
        var dir = CurrentLookingPosition - (Vector2)transform.position;
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            warningInstance_Range = AOEWarningFactory.CreateAoe_RangeAttackLine(
                transform.position, 
                transform.position + (Vector3)dir.normalized * (length), 
                AOEWarningFactory.HostileWarningColor, 
                time
            );
        }
    }

    public void EndAttackAnimation()
    {
        // Cleanup runs only on the server. Clients pick up the results through the SyncVars and
        // RpcSetSteeringSpeed.
        if (!isServer)
        {
            return;
        }
        
        // The chair and hitbox are released even when IsAttacking is already false, so a second
        // call is harmless.
        if (curChair != null)
        {
            curChair.Destroy();
            curChair = null;
        }

        if (curCollision)
        {
            curCollision.Despawn();
            curCollision = null;
        }
        
        if (IsAttacking)
        {
            IsAttacking = false;
            // RemoveStaggerResist runs only while isThrow is set, so it runs once for each
            // AddStaggerResist in Fire.
            if (isThrow)
            {
                NetworkisThrow = false;
                RemoveStaggerResist(100);
            }

            if (isCharging)
            {
                NetworkisCharging = false;
                Stop();
                // A dead unit keeps its hidden type. Otherwise the ghost hiding applied in
                // StartCharge is lifted.
                if (!IsDead)
                {
                    TopdownRigidbody.hiddenType = global::TopdownRigidbody.EHiddenType.None;
                }
            }
            
            RpcSetSteeringSpeed(1f);
            
        }
    }

    public void Fire()
    {
        if (!isServer)
        {
            return;
        }
        
        // Stagger resistance of 100 is held from the throw until EndAttackAnimation removes it.
        NetworkisThrow = true;
        AddStaggerResist(100);
        var dir = chairTargetPos - (Vector2)transform.position;
        // The chair spawns 0.2 units toward the target unless the target is within 0.3 units, in
        // which case it spawns at this unit's position. It is parented to this unit's parent, so
        // it does not move with the ghost.
        var chair = Instantiate(chairPrefab,  dir.magnitude > 0.3f ? (Vector2)transform.position + dir.normalized * (0.2f) : (Vector2)transform.position, Quaternion.identity, transform.parent);
        if (chair)
        {
            NetworkServer.Spawn(chair);
            curChair = chair.GetComponent<LibraryGhostChair>();
            // The chair flies to chairTargetPos at chairThrowSpeed and is given this unit as its
            // owner.
            curChair.SetMove(chairTargetPos, TopdownActor.CenterYPos, chairThrowSpeed, this);
        }
        
        var length = (chairTargetPos - (Vector2)transform.position).magnitude;
        
        // The melee warning spans the full distance to the target. That is the path the charge
        // will take.
        RpcCreateAttackWarning(length, 0.45f);
    }

    [Header("Library Ghost Melee")]
    public List<Unit_LibraryLivingStatue_Fragment> breakFxFragments = new List<Unit_LibraryLivingStatue_Fragment>();

    [Header("Chair")]
    public float chirShotMaxDistance = 7f;

    public float chairThrowSpeed = 10f;
    public Timer silhouetteFxTimer = new Timer(0.05f);

    public float chargingSpeed = 5f;

    private Trigger attackAnimationTrigger = new Trigger();
    private Trigger hitFeedbackUnlitAnimationTrigger = new Trigger();

    public void StartCharge()
    {
        if (!isServer)
        {
            return;
        }
        
        NetworkisCharging = true;
        // The body is hidden as a ghost while charging. EndAttackAnimation switches this back
        // unless the unit died.
        TopdownRigidbody.hiddenType = global::TopdownRigidbody.EHiddenType.Ghost;
        var direct =  chairTargetPos - (Vector2)transform.position;
        // The hitbox runs from the current position to chairTargetPos. It is kept in curCollision
        // so EndAttackAnimation can despawn it.
        curCollision = MeleeCollision.Pool.Spawn(collisionPrefab.gameObject, transform.position, false, EDamageFromType.DirectAttack, 
            "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, transform.position, chairTargetPos, null, null, 0f, EDamageElementalType.Physical, true);
    }

    protected override void DieClientside()
    {
        base.DieClientside();
        // The unlit layer is switched off on death, so its DEAD states only play if the layer is
        // active again.
        unlitAnimator.gameObject.SetActive(false);
        if (breakFxFragments.Count > 0)
        {
            Vector2 dir = chairPos - (Vector2)transform.position;
            foreach (var fragment in breakFxFragments)
            {
                // If the chair was at least 0.2 units away, fragments move to the chair with
                // velocityMultiplier 0.2. If no chair existed, chairPos equals this position, so
                // fragments stay where they are with their default multiplier.
                if (dir.magnitude >= 0.2f)
                {
                    fragment.transform.position = chairPos;
                    fragment.velocityMultiplier = 0.2f;
                }
                // Fragments are reparented to this unit's parent before activation so they are no
                // longer children of the dying unit.
                fragment.transform.SetParent(transform.parent);
                fragment.gameObject.SetActive(true);
            }
        }
    }
}
