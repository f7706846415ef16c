/*
 * Runs a giant skeleton boss's two attacks, a timed melee swing and a hand stomp, on the server,
 * and shows warnings for them on every client. The server sets currentAction and
 * attackAnimationState as synced values. The animation state machine built in
 * SetAnimationTransition reads those values to pick clips, and the clips' animation events call
 * back into the *_Animation methods. Those methods shake the camera everywhere, send warning RPCs
 * and create damage on the server only. EndAttackAnimation or CancelCurrentAction must return the
 * pair to None/Ready before a new attack is accepted. A separate stomp chain in Update spawns
 * bullets step by step along a bending path.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_HugeSkeleton : UnitAvatar
{
	public enum EAttackAnimationState
	{
		Ready,
		Fire
	}

	public enum ECurrentAction
	{
		None,
		Melee,
		HandStomp
	}

	[Header("Huge Skeleton")]
	[SyncVar]
	public ECurrentAction currentAction;

	[SyncVar]
	public EAttackAnimationState attackAnimationState;

	public Animator2D_SpriteRenderer glowBodyAnimator;

	[SyncVar]
	public Vector2 attackDir = Vector2.zero;

	public WeaponShoulder shoulder;

	public Transform attackPoint;

	public GameObject dieExplosionFxPrefab;

	public List<Unit_LibraryLivingStatue_Fragment> boneFragments = new List<Unit_LibraryLivingStatue_Fragment>();

	[Header("Melee")]
	public NewWeaponFireData meleeFireData;

	public Timer meleeAttackDelayTimer = new Timer(2.5f);

	private UI_AOEWarning_MeleeAttackLine meleeWarningInstance;

	[Header("Hand Stomp")]
	public NewWeaponFireData handStompFireData;

	public Transform handStompPoint;

	public GameObject handStompPrefab;

	public float handStompWarningTime = 0.7f;

	public Timer handStompFireTimer = new Timer(0.3f);

	[Header("Remote Stomp")]
	public GameObject remoteStompExplosionPrefab;

	public Vector2 remoteStompSize = new Vector2(4f, 3f);

	private Vector2 remoteStompPosition = Vector2.zero;

	public int handStompCount = 7;

	private Vector3 lastHandStompPosition = Vector3.zero;

	private UnitAvatar handStompTarget;

	private float lastHandStompAngle;

	private int handStompCounter;

	private UI_AOEWarning_RangeAttackLine handStompWarning;

	public bool IsHandStompFiring { get; private set; }

	/// <summary>
	/// Draws the melee hit shape at attackPoint in the editor, only when both the fire data and the
	/// point are assigned.
	/// </summary>
	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		if ((bool)meleeFireData && (bool)attackPoint)
		{
			meleeFireData.DrawGizmos(attackPoint.position);
		}
	}

	/// <summary>
	/// The glow layer receives the same transition list as the body, so its clips switch on the
	/// same synced conditions.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		if (glowBodyAnimator != null)
		{
			glowBodyAnimator.SetTransition(SetAnimationTransition());
		}
	}

	protected override void Update()
	{
		base.Update();
		if ((bool)shoulder)
		{
			float angle = BratavexUtility.GetAngle(CurrentLookingPosition, base.transform.position);
			shoulder.transform.eulerAngles = new Vector3(0f, 0f, angle);
		}
		// This runs on every instance, clients included, so any live warning follows the synced
		// attackDir each frame.
		if ((bool)meleeWarningInstance)
		{
			meleeWarningInstance.SetAngle(BratavexUtility.GetAngleFromVector(attackDir));
		}
		if ((bool)handStompWarning)
		{
			handStompWarning.SetFromTo(base.transform.position, base.transform.position + (Vector3)attackDir * 4f);
		}
		// Everything below runs only on the server, because it writes synced fields and spawns
		// damage.
		if (!base.isServer)
		{
			return;
		}
		attackDir = (CurrentLookingPosition - (Vector2)base.transform.position).normalized;
		if (currentAction == ECurrentAction.Melee && attackAnimationState == EAttackAnimationState.Ready)
		{
			// Steering is held at zero for the last quarter of the delay, so it stays locked even
			// if something reset it after MeleeAttack. With a 2.5 s timer that is after 1.875 s.
			if (meleeAttackDelayTimer.Ratio > 0.75f)
			{
				LockSteeringSpeed();
			}
			// When the delay ends, Fire moves the animator from MELEE_READY to MELEE, and the
			// clip's event then calls MeleeAttack_Animation.
			if (meleeAttackDelayTimer.Update(Time.deltaTime))
			{
				attackAnimationState = EAttackAnimationState.Fire;
				lookAtAimedDir = true;
			}
		}
		// The stomp chain advances only on frames where handStompFireTimer reports a completed
		// interval, one step per interval.
		if (!IsHandStompFiring || !handStompFireTimer.Update(Time.deltaTime))
		{
			return;
		}
		// If the target is gone or dead, the chain keeps its last heading instead of steering.
		bool hasLiveTarget = (bool)handStompTarget && !handStompTarget.IsDead;
		if (handStompCounter < handStompCount)
		{
			Vector3 position = lastHandStompPosition;
			Bullet.Pool.Spawn(handStompPrefab, position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, position, position, null, null, 0f, EDamageElementalType.Physical, true);
			if (hasLiveTarget)
			{
				float angleToTarget = BratavexUtility.GetAngle(handStompTarget.transform.position, lastHandStompPosition);
				// The heading turns at most 15 degrees per step toward the target. Each bullet is
				// placed 1.5 units past the previous one, so 7 steps cover 9 units beyond the
				// first spot.
				lastHandStompAngle = Mathf.MoveTowardsAngle(lastHandStompAngle, angleToTarget, 15f);
			}
			Vector2 vector2FromAngle = BratavexUtility.GetVector2FromAngle(lastHandStompAngle);
			lastHandStompPosition += (Vector3)vector2FromAngle * 1.5f;
		}
		// If the next spot lies inside a tile, the counter is set to 999, and the increment below
		// pushes it past handStompCount, which ends the chain at once.
		if ((bool)Physics2D.OverlapPoint(lastHandStompPosition, CombatManager.TileLayerMask))
		{
			handStompCounter = 999;
		}
		handStompCounter++;
		if (handStompCounter >= handStompCount)
		{
			IsHandStompFiring = false;
			// The counter is reset to zero so the next chain starts from its first step.
			handStompCounter = 0;
		}
	}

	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		List<FSMTransitionMetadata> list = base.SetAnimationTransition();
		// Both attacks start from IDLE only while attackAnimationState is Ready. Setting Fire
		// therefore also blocks a second entry until EndAttackAnimation restores Ready.
		list.Add(new FSMTransitionMetadata("IDLE", "MELEE_READY", new FSMTransitionCriteria(() => currentAction == ECurrentAction.Melee && attackAnimationState == EAttackAnimationState.Ready)));
		list.Add(new FSMTransitionMetadata("MELEE_READY", "MELEE", new FSMTransitionCriteria(() => attackAnimationState == EAttackAnimationState.Fire)));
		list.Add(new FSMTransitionMetadata("MELEE", "IDLE", new FSMTransitionCriteria(() => true), true));
		list.Add(new FSMTransitionMetadata("IDLE", "HANDSTOMP", new FSMTransitionCriteria(() => currentAction == ECurrentAction.HandStomp && attackAnimationState == EAttackAnimationState.Ready)));
		list.Add(new FSMTransitionMetadata("HANDSTOMP", "IDLE", new FSMTransitionCriteria(() => true), true));
		return list;
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// EndAttackAnimation acts only on the server. On clients this call clears the base state
		// and the stomp fields only.
		EndAttackAnimation();
		IsHandStompFiring = false;
		handStompTarget = null;
	}

	[ClientRpc]
	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		// Clients drop any melee or stomp-line warning so that no warning outlives the cancelled
		// attack.
		RemoveAttackWarning();
		if ((bool)glowBodyAnimator)
		{
			glowBodyAnimator.SetEntryState();
		}
	}

	public override void Die(int hitLevel, DamageInstance diedFrom)
	{
		base.Die(hitLevel, diedFrom);
		IsHandStompFiring = false;
	}

	protected override void DieClientside()
	{
		base.DieClientside();
		SpriteFx.Pool.Spawn(dieExplosionFxPrefab, base.transform.position).SetBodyYPos(0.65f);
		TopdownActor.InactiveShadow();
		TopdownActor.bodyRenderer.gameObject.SetActive(value: false);
		// The bone fragments are moved under this object's parent before being shown, so they no
		// longer follow this transform once the body is hidden.
		if (boneFragments.Count <= 0)
		{
			return;
		}
		foreach (Unit_LibraryLivingStatue_Fragment boneFragment in boneFragments)
		{
			boneFragment.transform.SetParent(base.transform.parent);
			boneFragment.gameObject.SetActive(value: true);
		}
	}

	private void RemoveAttackWarning()
	{
		if (meleeWarningInstance != null)
		{
			meleeWarningInstance.Despawn();
			meleeWarningInstance = null;
		}
		if (handStompWarning != null)
		{
			handStompWarning.Despawn();
			handStompWarning = null;
		}
	}

	/// <summary>
	/// Returns the attack fields to None/Ready and gives steering back, which makes the unit accept
	/// MeleeAttack or HandStomp again.
	/// </summary>
	public void EndAttackAnimation()
	{
		if (!base.isServer)
		{
			return;
		}
		currentAction = ECurrentAction.None;
		attackAnimationState = EAttackAnimationState.Ready;
		lookAtAimedDir = true;
		steeringSpeed = 1f;
	}

	public void LockSteeringSpeed()
	{
		if (base.isServer)
		{
			steeringSpeed = 0f;
		}
	}

	public void MeleeAttack()
	{
		// The call is ignored while any action is in progress, so one attack cannot overwrite
		// another.
		if (base.isServer && currentAction == ECurrentAction.None)
		{
			currentAction = ECurrentAction.Melee;
			attackAnimationState = EAttackAnimationState.Ready;
			// The delay timer is restarted from zero, and the aim direction is stored once. Update
			// keeps refreshing attackDir afterwards.
			meleeAttackDelayTimer.Ratio = 0f;
			lookAtAimedDir = false;
			steeringSpeed = 0f;
			attackDir = (CurrentLookingPosition - (Vector2)base.transform.position).normalized;
		}
	}

	public void MeleeAttack_Animation()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Continous, (Vector2)(Vector3.up * 0.0625f));
		if (base.isServer)
		{
			RemoveAttackWarning();
			// Old warnings are removed right before the damage is created, so the warning
			// disappears exactly as the hit lands.
			meleeFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", true, this, attackPoint.position, attackPoint.position + (Vector3)attackDir, 0.75f);
		}
	}

	public void CreateMeleeAttackWarning_Animation()
	{
		if (base.isServer)
		{
			RpcCreateMeleeAttackWarning();
		}
	}

	[ClientRpc]
	private void RpcCreateMeleeAttackWarning()
	{
		RemoveAttackWarning();
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			Vector2 warningSize = new Vector2(0f, 0f);
			float angleFromVector = BratavexUtility.GetAngleFromVector(attackDir);
			Vector2 projectileSize = meleeFireData.GetProjectileSize(angleFromVector);
			warningSize.x += projectileSize.x;
			warningSize.y += projectileSize.y;
			// The warning lasts the full melee delay, which is 2.5 s by default, and the next
			// argument is 20% of it, 0.5 s.
			meleeWarningInstance = AOEWarningFactory.CreateAoe_MeleeAttackLine(base.transform.position, warningSize, angleFromVector, meleeAttackDelayTimer.time, meleeAttackDelayTimer.time * 0.2f, AOEWarningFactory.HostileWarningColor);
		}
	}

	public void HandStomp(UnitAvatar target)
	{
		if (base.isServer && currentAction == ECurrentAction.None)
		{
			currentAction = ECurrentAction.HandStomp;
			attackAnimationState = EAttackAnimationState.Ready;
			handStompTarget = target;
		}
	}

	public void CreateHandStompWarning_Animation()
	{
		// The target's position is read here, so handStompTarget must be set by HandStomp first. A
		// null target would fail at this line.
		if (base.isServer)
		{
			// The position is stored on the server at warning time, so the remote blast later
			// lands where the warning was shown even if the target has moved.
			remoteStompPosition = handStompTarget.transform.position;
			RpcCreateHandStompWarning(base.transform.position, remoteStompPosition);
		}
	}

	[ClientRpc]
	private void RpcCreateHandStompWarning(Vector2 myPosition, Vector2 position)
	{
		RemoveAttackWarning();
		if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			// Two rectangles of remoteStompSize, each shown for handStompWarningTime, mark the
			// boss's own spot and the remote spot. They are not kept in a field, so
			// RemoveAttackWarning does not reach them.
			AOEWarningFactory.CreateAoe_Rectangle(myPosition, myPosition, AOEWarningFactory.HostileWarningColor, remoteStompSize, handStompWarningTime);
			AOEWarningFactory.CreateAoe_Rectangle(position, position, AOEWarningFactory.HostileWarningColor, remoteStompSize, handStompWarningTime);
		}
	}

	public void FireHandStompAttack_Animation()
	{
		GameCamera.Instance.targetTracker.CreateCameraShaking(base.transform.position, EShakeCameraType.Impact, (Vector2)(Vector3.up * 0.3f), 0.5f);
		if (base.isServer)
		{
			CreateStompExplosion(base.transform.position);
			CreateStompExplosion(remoteStompPosition);
			handStompFireData.CreateSwingFx(showDecal: true, base.transform, base.transform.position, Vector3.zero, 1f);
			// Fire keeps the IDLE to HANDSTOMP transition closed until EndAttackAnimation runs.
			attackAnimationState = EAttackAnimationState.Fire;
		}
	}

	private void CreateStompExplosion(Vector2 position)
	{
		// The explosion is given its owner, factions, damage and size on the server before
		// NetworkServer.Spawn hands it to Mirror.
		GameObject gameObject = Object.Instantiate(remoteStompExplosionPrefab, position, Quaternion.identity);
		WideAreaExplosion explosion = gameObject.GetComponent<WideAreaExplosion>();
		explosion.owner = this;
		explosion.attackFaction = GetHostileFactionLayers(EDamageFromType.DirectAttack);
		explosion.damage = RequestStandardDamage();
		explosion.size = remoteStompSize;
		NetworkServer.Spawn(gameObject);
	}
}
