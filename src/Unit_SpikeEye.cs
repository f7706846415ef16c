/*
 * Drives a hovering eye enemy whose attack has two stages. Attack shows a warning and starts a
 * melee dash, and when the dash timer runs out, AttackRange switches to an aimed shot. The server
 * decides every step in Update and sends the action and phase to clients through ClientRpcs, while
 * each peer updates the pupil, warning markers and trail effects locally. CurrentAction and
 * attackPhase are shared state read by both the Update logic and the animation transitions, so
 * they have to change together. Heavy hits stop the hover so the body falls until hit feedback
 * ends.
 */
using Mirror;
using UnityEngine;

public class Unit_SpikeEye : UnitAvatar
{
    /// <summary>
    /// Start replaces this with the pupil's placed local height, so the pupil offset is always
    /// measured from where it was placed in the scene.
    /// </summary>
    private float pupilBaseHeight = 0.53125f;
    public GameObject attackFxPrefab;

    [Header("Pupil")]
    public GameObject pupilObject;

    /// <summary>
    /// Changed only through the RPC handlers and OnRpcCancelCurrentAction; both the server branch
    /// of Update and the animation transitions branch on it.
    /// </summary>
    public ECurrentAction CurrentAction { get; private set; }
    /// <summary>
    /// False while a hit above level 1 is playing; it controls both the hover and the pupil's
    /// visibility.
    /// </summary>
    private bool isFlapping;

    [Header("Bullet")]
    public NewWeaponFireData fireData;

    [Header("Flapping")]
    public float targetHeight = 0.3f;

    [Header("Melee")]
    public NewWeaponFireData meleeFireData;
    public float meleeAttackMovementSpeed = 15f;
    /// <summary>
    /// The wait before the dash starts; its length also sets how long the melee warning stays
    /// visible.
    /// </summary>
    public Timer meleeAttackDelay = new Timer(1.5f);
    /// <summary>
    /// Counts only while isMeleeAttackMoving is set; when it expires, control passes to
    /// AttackRange.
    /// </summary>
    public Timer meleeAttackEndTimer = new Timer(1f);
    public Timer meleeAttackTrailFxTimer = new Timer(0.2f);
    private ProjectileBase swing;
    /// <summary>
    /// Attack sets this to the unit look direction times 3, so the dash covers
    /// meleeAttackMovementSpeed times 3 units per second.
    /// </summary>
    private Vector3 meleeAttackDirection = Vector2.zero;

    [Header("공격 경고 시간")]
    public float attackWarningTime = 0.5f;
    private UI_AOEWarning_MeleeAttackLine attackWarningObject;
    /// <summary>
    /// 0, 1 or 2 as GetCurrentAimedDir picks it; -1 when no range attack is set, which matches none
    /// of the IDLE transitions.
    /// </summary>
    private int attackDir = -1;
    public float meleeAttackWarningSize = 1f;

	protected override void Start()
	{
		base.Start();
		pupilBaseHeight = pupilObject.transform.localPosition.y;
		isFlapping = true;
	}
	protected override void Update()
    {
        base.Update();

        // The range warning line follows the aim each frame; once it despawns itself, the
        // reference is dropped and later frames skip this block.
        if (rangeAttackWarningInstance)
        {
            if (rangeAttackWarningInstance.IsSpawned)
            {
                var lookDirection = (Vector3)CurrentLookingPosition - transform.position;
                // The look distance is clamped to 3..5, so a target 8 away draws a 5-long line and
                // a target 1 away draws a 3-long line.
                rangeAttackWarningInstance.SetFromTo(transform.position, transform.position + lookDirection.normalized * Mathf.Clamp(lookDirection.magnitude, 3, 5f));
            }
            else
            {
                rangeAttackWarningInstance = null;
            }
        }

        var lookDir = (Vector3)(CurrentLookingPosition - (Vector2)transform.position);
		var pupilDir = lookDir.normalized;
		
		// The pupil hides while a heavy hit has stopped flapping or during the range shot, and
		// shows again once flapping resumes outside it.
		if (!isFlapping && pupilObject.activeSelf) pupilObject.SetActive(false);
		if (CurrentAction == ECurrentAction.AttackRange)
		{
			if (pupilObject.activeSelf) 
				pupilObject.SetActive(false);
		}
		else if (!pupilObject.activeSelf && isFlapping)
		{
			pupilObject.SetActive(true);
		}
        
        if (IsInBattle)
        {
			// The offset grows with distance up to 3 units and is capped at 0.125; for example, a
			// target 1.5 away straight along x gives x 0.0625 before the flip.
			var offset = pupilDir * 0.125f * (Mathf.Clamp(lookDir.magnitude, 0, 3f) / 3f);
			// Vertical offset is halved, and x is mirrored by the facing direction so the pupil
			// still tracks the target when the body is flipped.
			offset.y *= 0.5f;
			offset.x *= TopdownRigidbody.Direction;

			pupilObject.transform.localPosition = new Vector3(0, pupilBaseHeight) + offset;
        }
        else
        {
            pupilObject.transform.localPosition = new Vector3(0, pupilBaseHeight);
		}

        // Runs on every peer because isMeleeAttackMoving is a SyncVar; every peer spawns a trail
        // silhouette each 0.2 s, but only the server moves the body.
        if (isMeleeAttackMoving)
        {
            if (meleeAttackTrailFxTimer.Update(Time.deltaTime))
            {
                SilhouetteFx.Pool.Spawn(TopdownActor.bodyRenderer.transform.position).SetSprite(TopdownActor.bodyRenderer.sprite, Color.white, transform.localScale, 0.4f);
			}
            
            // Per-frame step: at 60 fps this is 15 × 0.0167 × 3, about 0.75 units.
            if (isServer) TopdownRigidbody.RequestMove(meleeAttackMovementSpeed * Time.deltaTime * meleeAttackDirection);
		}

		if (isServer)
        {
			if (isFlapping)
			{
				// Any knockback force decays toward zero only while the unit is off the ground.
				if (!TopdownRigidbody.IsGrounded)
				{
					//공중일 때
					TopdownRigidbody.SetExternalForce(Vector2.MoveTowards(TopdownRigidbody.ExternalForce, Vector2.zero, TopdownRigidbody.ExternalForceDrag * Time.deltaTime));
				}

				float currentHeight = TopdownRigidbody.YPosition;
				float heightDiff = targetHeight - currentHeight;

                // Velocity equals the height gap with gravity turned off, so the unit eases toward
                // targetHeight: at height 0.1 it rises at 0.2, and at 0.3 it stops.
                TopdownRigidbody.SetGravityVelocityAndScale(heightDiff, 0);
			}
            else
            {
                // Without flapping, normal gravity brings the unit down.
                TopdownRigidbody.SetGravityScale(1f);
			}
		}
        

		if (isServer)
        {
            if(CurrentAction == ECurrentAction.Attack)
            {
                // Attack leaves the phase at Ready, so the dash waits here until the phase becomes
                // None or Fire, for example after FireBulletAnimation sets Fire.
                if (attackPhase is EMonsterAttackPhase.None or EMonsterAttackPhase.Fire)
                {
                    if (!isMeleeAttackMoving)
                    {
                        if(meleeAttackDelay.Update(Time.deltaTime))
                        {
                            RpcSetAttackPhase(EMonsterAttackPhase.Ready);
                            isMeleeAttackMoving = true;
                            // The created projectile is kept in swing so it can be despawned when
                            // the dash ends or the attack is cancelled.
                            meleeFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, transform.position, CurrentLookingPosition
                               , 0.3f, (i, p) =>
                             {
                                 swing = p;
                             });
                        }
                    }
                    else
                    {
                        if (meleeAttackEndTimer.Update(Time.deltaTime))
                        {
                            if (swing)
                            {
                                swing.Despawn();
                                swing = null;
                            }
                            isMeleeAttackMoving = false;
                            // AttackRange proceeds only while CurrentAction is still Attack, which
                            // hands the unit over to the aimed shot.
                            AttackRange();
                        }
                    }
                }
            }
            else if(CurrentAction == ECurrentAction.AttackRange)
            {
                if(attackPhase == EMonsterAttackPhase.Fire)
                {
                    // FireBulletAnimation sets Fire; switching straight to EndOfAttack makes this
                    // branch shoot once and lets FIRING move on to ENDATTACK.
                    RpcSetAttackPhase(EMonsterAttackPhase.EndOfAttack);
                    RpcCreateAttackFx(pupilDir);
                    // The shot starts 0.5 units out along the pupil direction, at hover height
                    // plus the same offset the muzzle effect uses.
                    fireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, (Vector2)transform.position + (Vector2)pupilDir * 0.5f, CurrentLookingPosition
                    , targetHeight + 0.4375f);
                }
            }

		}
    }
    
    [ClientRpc]
    public void RpcCreateAttackFx(Vector3 lookDir)
    {
        // Uses the same origin and height offset as the server shot, so the flash lines up with
        // the bullet.
        SpriteFx.Pool.Spawn(attackFxPrefab, transform.position + lookDir * 0.5f).SetBodyYPos(TopdownActor.YPos + 0.4375f);
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();
		// Ends the melee state, despawning the warning and the swing, then restores aim tracking.
		EndAttackAnimation();
        lookAtAimedDir = true;
    }
    protected override void OnRpcCancelCurrentAction()
    {
		base.OnRpcCancelCurrentAction();
		// Clears the range warning line, which EndAttackAnimation does not touch.
		if (rangeAttackWarningInstance != null)
		{
			rangeAttackWarningInstance.Despawn();
			rangeAttackWarningInstance = null;
		}

		CurrentAction = ECurrentAction.None;
		attackPhase = EMonsterAttackPhase.None;
	}

	UI_AOEWarning_RangeAttackLine rangeAttackWarningInstance;
	public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var list = base.SetAnimationTransition();
        

		// Each range attack uses one of three animation sets chosen by attackDir; FIRING leaves
		// only when the phase reaches EndOfAttack.
		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.AttackRange && attackDir == 0), false));
		list.Add(new FSMTransitionMetadata("ATTACK", "FIRING", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING", "ENDATTACK", new FSMTransitionCriteria(() => attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));

		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK_SIDE", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.AttackRange && attackDir == 2), false));
		list.Add(new FSMTransitionMetadata("ATTACK_SIDE", "FIRING_SIDE", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING_SIDE", "ENDATTACK_SIDE", new FSMTransitionCriteria(() => attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK_SIDE", "IDLE", new FSMTransitionCriteria(() => true), true));

		list.Add(new FSMTransitionMetadata("IDLE", "ATTACK_UPPER", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.AttackRange && attackDir == 1), false));
		list.Add(new FSMTransitionMetadata("ATTACK_UPPER", "FIRING_UPPER", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("FIRING_UPPER", "ENDATTACK_UPPER", new FSMTransitionCriteria(() => attackPhase == EMonsterAttackPhase.EndOfAttack), false));
		list.Add(new FSMTransitionMetadata("ENDATTACK_UPPER", "IDLE", new FSMTransitionCriteria(() => true), true));

		// MELEE_LOOP holds for the whole dash; the switch to AttackRange at its end moves it on to
		// MELEE_STOP.
		list.Add(new FSMTransitionMetadata("IDLE", "MELEE", new FSMTransitionCriteria(() => CurrentAction == ECurrentAction.Attack), false));
		list.Add(new FSMTransitionMetadata("MELEE", "MELEE_LOOP", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("MELEE_LOOP", "MELEE_STOP", new FSMTransitionCriteria(() => CurrentAction != ECurrentAction.Attack), false));
		list.Add(new FSMTransitionMetadata("MELEE_STOP", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	public int GetCurrentAimedDir()
    {
		var lookDir = (Vector3)(CurrentLookingPosition - (Vector2)transform.position);

		// Uses the absolute angle, so mirrored aims map to the same value; for example, 150 gives
		// 0, 30 gives 1 and 90 gives 2.
		if (Mathf.Abs(((Vector2)lookDir.normalized).GetAngleFromVector()) > 140)
			return 0; //밑
		if (Mathf.Abs(((Vector2)lookDir.normalized).GetAngleFromVector()) < 40)
			return 1; //위
		return 2; //측면

	}

	public override void OnStartHitFeedback(int hitLevel)
	{
		base.OnStartHitFeedback(hitLevel);
		// Only hit levels above 1 stop flapping, while OnStopHitFeedback always restores it.
		if (hitLevel > 1)
        {
			isFlapping = false;
		}

	}

	public override void OnStopHitFeedback()
	{
		base.OnStopHitFeedback();
		isFlapping = true;
	}

	public void AttackRange()
    {
        if (!isServer) return;
		// Runs only on the server and only from the melee stage.
		if (CurrentAction != ECurrentAction.Attack) return;
		
		lookAtAimedDir = true;
        // Snaps the aim to AimedPosition so that RpcStartAttackRange picks its direction from the
        // current target.
        ForceAimToPosition(AimedPosition);
		RpcSetAttackPhase(EMonsterAttackPhase.Ready);
        RpcStartAttackRange();
    }

    [ClientRpc]
    public void RpcStartAttackRange()
    {
        CurrentAction = ECurrentAction.AttackRange;
        // Read once at the start, so the animation set stays fixed even if the aim turns later.
        attackDir = GetCurrentAimedDir();
		// Warnings show when there is no CombatManager or when it allows them for this unit.
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			var lookDir = ((Vector3)CurrentLookingPosition - transform.position);

			rangeAttackWarningInstance = AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, transform.position + lookDir.normalized * Mathf.Clamp(lookDir.magnitude, 3, 5f), AOEWarningFactory.HostileWarningColor, attackWarningTime);
		}
	}

	public void FireBulletAnimation()
	{
        if (!isServer) return;
		// The server-side phase change is what makes Update fire the shot.
		RpcSetAttackPhase(EMonsterAttackPhase.Fire);
	}

	public void Attack()
    {
        if (!isServer) return;
        // Starts only from no action, so repeated calls during an attack do nothing.
        if(CurrentAction == ECurrentAction.None)
        {
			lookAtAimedDir = false;
			CanMove = false;
			attackPhase = EMonsterAttackPhase.Ready;
            // Timers are rewound so every attack waits the full delay and the full dash time.
            meleeAttackDelay.Ratio = 0;
            meleeAttackEndTimer.Ratio = 0;
            meleeAttackDirection = (CurrentLookingPosition - (Vector2)transform.position).normalized * 3;
            RpcCreateAttackWarning(meleeAttackDirection);
            RpcSetCurrentAction(ECurrentAction.Attack);
        }
	}

    [ClientRpc]
    void RpcCreateAttackWarning(Vector2 attackDir)
    {
		// Any previous warning is removed so each unit has at most one melee line.
		if (attackWarningObject)
		{
			if (attackWarningObject.IsSpawned)
				attackWarningObject.Despawn();
			attackWarningObject = null;
		}


		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			// Length covers the dash distance plus half the swing; speed 15, size 1 and a
			// projectile size of (1, 2) give a 1 by 16 warning.
			var totalWarningSize = new Vector2(0, meleeAttackMovementSpeed * meleeAttackWarningSize);
			var angle = attackDir.GetAngleFromVector();
			var projSize = meleeFireData.GetProjectileSize(angle);

			totalWarningSize.x += projSize.x;
			totalWarningSize.y += projSize.y * 0.5f;
			// Shown for the melee delay, so it disappears when the dash starts.
			attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, totalWarningSize, angle, meleeAttackDelay.time, 0.5f, AOEWarningFactory.HostileWarningColor);
		}
	}

    public void EndAttackAnimation()
    {
        // Warning cleanup and CanMove run on every peer; the rest is server-only because it sends
        // RPCs and owns swing.
        CanMove = true;
		if (attackWarningObject)
		{
			if (attackWarningObject.IsSpawned)
				attackWarningObject.Despawn();
			attackWarningObject = null;
		}

        if (!isServer) return;
		
		if(swing != null)
        {
            swing.Despawn(); 
            swing = null;
        }
        isMeleeAttackMoving = false;
        RpcSetCurrentAction(ECurrentAction.None);
		RpcSetAttackPhase(EMonsterAttackPhase.None);
        attackDir = -1;
	}

	[ClientRpc]
    public void RpcSetAttackPhase(EMonsterAttackPhase value)
    {
        attackPhase = value;
    }

    [ClientRpc]
    public void RpcSetCurrentAction(ECurrentAction value)
    {
        CurrentAction = value;
    }

    [SyncVar]
    public bool isMeleeAttackMoving;

    public enum ECurrentAction
    {
        None, Attack, AttackRange
    }
}
