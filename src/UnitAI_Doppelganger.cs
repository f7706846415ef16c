/*
 * Drives a weapon-wielding foe on the server. It equips weaponEntity, counts attack animations
 * through the weapon's onBeginAttackAnimation event, and alternates between a waiting stance and
 * attack runs. Each found-enemy update advances timers by attack speed and gives the special
 * attack priority over the basic one. The unit approaches until the chosen attack's range, then
 * runs the attack as a coroutine whose flags make IsAttacking true. Movement code sets
 * currentMovementType using separate idle and attack thresholds, and a shared switch turns it into
 * motion, path-following or a stop. Dashes sample random directions checked with raycasts.
 * StopAttack tears down the coroutine and weapon state whenever the AI leaves combat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_Doppelganger : UnitAI_NewBasic
{
	[Header("Doppelganger")]
	public WeaponEntity weaponEntity;

	private Unit_WeaponEquipped weaponUnit;

	/// <summary>
	/// Pause after an attack animation begins. Until it fires, the unit stands still and neither
	/// attack timer advances.
	/// </summary>
	public Timer attackDelayTimer = new Timer(0.5f, false, false);

	[Header("Basic Attack")]
	public Timer tryAttackTimer = new Timer(3f);

	/// <summary>
	/// Number of attack animation starts a basic attack waits for before it stops the weapon.
	/// </summary>
	public int basicAttackCombo = 3;

	public float tryBasicAttackDistance = 4f;

	[Header("Special Attack")]
	public Timer trySpecialAttackTimer = new Timer(3f);

	public float trySpecialAttackDistance = 6f;

	public float specialAttackInputTime = 2f;

	[Header("Dash")]
	public bool canDash = true;

	public Timer tryDashCheckTimer = new Timer(0.2f, false, false);

	public Timer dashLockAfterAttackTimer = new Timer(2f, false, false);

	private bool isNormalAttack;

	private bool isSpecialAttack;

	private Coroutine attackCoroutine;

	private bool isBasicAttackAnimation;

	[Header("Distance")]
	public bool gizmosDrawForAttack;

	/// <summary>
	/// Idle and attack thresholds pair up as enter and leave values. With the defaults, an idle
	/// unit backs off under 0.66 until 2.2 away, and approaches beyond 6 until within 4.
	/// </summary>
	public float distanceNoneToFartherForIdle = 0.66f;

	public float distanceFartherToNoneForIdle = 2.2f;

	public float distanceNoneToCloserForIdle = 6f;

	public float distanceCloserToNoneForIdle = 4f;

	public float distanceNoneToFartherForAttack = 0.1f;

	public float distanceFartherToNoneForAttack = 1.5f;

	public float distanceNoneToCloserForAttack = 2f;

	public float distanceCloserToNoneForAttack = 1.5f;

	private EApproachMovementType currentMovementType;

	public bool IsAttacking
	{
		get
		{
			if (isNormalAttack)
			{
				return true;
			}
			return isSpecialAttack;
		}
	}

	private bool CanDash
	{
		get
		{
			if (canDash)
			{
				return dashLockAfterAttackTimer.Check();
			}
			return false;
		}
	}

	public override bool Weaved()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		weaponUnit = GetComponent<Unit_WeaponEquipped>();
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		weaponUnit.EquipWeapon(weaponEntity);
		weaponUnit.onBeginAttackAnimation += OnBeginAttackAnimation;
		dashLockAfterAttackTimer.Ratio = 1f;
	}

	public override void OnStopServer()
	{
		base.OnStopServer();
		// Removes the handler added in OnStartServer so it does not run after the server stops.
		weaponUnit.onBeginAttackAnimation -= OnBeginAttackAnimation;
	}

	public override void CancelAction()
	{
		base.CancelAction();
		StopAttack();
		Avatar.Stop();
	}

	protected override void OnFoundTarget(bool exMark)
	{
		base.OnFoundTarget(exMark);
		StopAttack();
	}

	protected override void OnAIUpdate_PeacefulState()
	{
		base.OnAIUpdate_PeacefulState();
		StopAttack();
	}

	protected override void OnAIUpdate_FollowLeader(UnitAvatar leader)
	{
		base.OnAIUpdate_FollowLeader(leader);
		StopAttack();
	}

	/// <summary>
	/// Called on cancel, on finding a target, while peaceful and while following a leader, so any
	/// running attack coroutine and weapon input are dropped.
	/// </summary>
	private void StopAttack()
	{
		weaponUnit.StopAttack();
		weaponUnit.StopSpecialAttack();
		isNormalAttack = false;
		isSpecialAttack = false;
		isBasicAttackAnimation = false;
		if (attackCoroutine != null)
		{
			StopCoroutine(attackCoroutine);
			attackCoroutine = null;
			Avatar.steeringSpeed = 1f;
		}
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		Vector2 toTarget = (Vector2)(CurrentTarget.transform.position - base.transform.position);
		// Dash timers advance in real time, unscaled by attack speed.
		tryDashCheckTimer.AddTimer(Time.deltaTime);
		dashLockAfterAttackTimer.AddTimer(Time.deltaTime);
		if (!IsAttacking)
		{
			if (attackDelayTimer.Check())
			{
				trySpecialAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
				// The basic timer charges only while the special one is not ready, so a ready
				// special attack always goes first.
				if (!trySpecialAttackTimer.Check())
				{
					tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
				}
				if ((trySpecialAttackTimer.Check() || tryAttackTimer.Check()) && IsAttackAvailable())
				{
					// Range follows the ready timer, with special taking priority: 6 for special
					// and 4 for basic by default.
					float attackDistance = (trySpecialAttackTimer.Check() ? trySpecialAttackDistance : tryBasicAttackDistance);
					if (toTarget.magnitude > attackDistance)
					{
						AttackMovement();
					}
					else
					{
						// Only one attack coroutine starts per frame, and the special attack is
						// tried first.
						if (trySpecialAttackTimer.Update(0f))
						{
							attackCoroutine = StartCoroutine(SpecialAttackCoroutine());
						}
						else if (tryAttackTimer.Update(0f))
						{
							attackCoroutine = StartCoroutine(BasicAttackCoroutine());
						}
						currentMovementType = EApproachMovementType.None;
					}
				}
				else
				{
					WaitMovement();
				}
			}
			else
			{
				attackDelayTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
				// Stands still while the post-animation delay runs.
				currentMovementType = EApproachMovementType.None;
			}
		}
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			Avatar.Stop();
			break;
		case EApproachMovementType.Farther:
			Avatar.Move(-toTarget);
			break;
		case EApproachMovementType.Closer:
		{
			// Nodes within 0.5 units are passed to the next one, and without a path the unit moves
			// straight at the target.
			if (IsPathAvailable)
			{
				Vector2 toPathNode = (Vector2)(CurrentPathNode - base.transform.position);
				if (toPathNode.magnitude < 0.5f)
				{
					MoveNextPathNode();
				}
				else
				{
					Avatar.Move(toPathNode);
				}
			}
			else
			{
				Avatar.Move(toTarget);
			}
			break;
		}
		}
	}

	protected virtual bool IsAttackAvailable()
	{
		// No attack is started while the dash module reports a dash in progress.
		if (Avatar.CurrentDashModule != null)
		{
			return !Avatar.CurrentDashModule.IsDashing;
		}
		return true;
	}

	protected virtual void WaitMovement()
	{
		Vector3 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		if (currentMovementType == EApproachMovementType.None)
		{
			if (distance < distanceNoneToFartherForIdle)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else if (distance > distanceNoneToCloserForIdle)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
		}
		else if (currentMovementType == EApproachMovementType.Closer)
		{
			if (distance <= distanceCloserToNoneForIdle)
			{
				currentMovementType = EApproachMovementType.None;
			}
		}
		else if (currentMovementType == EApproachMovementType.Farther && distance >= distanceFartherToNoneForIdle)
		{
			currentMovementType = EApproachMovementType.None;
		}
		// Samples 10 angle offsets from -60 to 48 degrees in 12-degree steps, shuffled, and probes
		// each with a 2-unit raycast against blocking layers. The first clear direction is dashed
		// along for 2 units. The first pass (i = -1) aims away from the target and the second
		// toward it, and the second pass runs only if the first found no clear direction.
		if (currentMovementType == EApproachMovementType.Farther && CanDash && Avatar.CurrentDashModule != null && Avatar.CurrentDashModule.CanDash && (bool)Avatar.CurrentDashModule && Avatar.CurrentDashModule.CanDash && tryDashCheckTimer.Update(0f))
		{
			List<float> angleOffsets = new List<float>();
			float spreadAngle = 120f;
			float angleStep = spreadAngle / 10f;
			for (int i = -1; i <= 1; i += 2)
			{
				for (float offset = (0f - spreadAngle) * 0.5f; offset < spreadAngle * 0.5f; offset += angleStep)
				{
					angleOffsets.Add(offset);
				}
				angleOffsets.Shuffle();
				bool dashed = false;
				while (angleOffsets.Count > 0)
				{
					Vector3 dashDirection = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(toTarget.normalized * i) + angleOffsets[0]);
					if (!Physics2D.Raycast(base.transform.position, dashDirection, 2f, CombatManager.BlockCharacterLayerMask))
					{
						Avatar.Stop();
						Avatar.Dash(base.transform.position + dashDirection * 2f);
						dashed = true;
						break;
					}
					angleOffsets.RemoveAt(0);
				}
				if (dashed)
				{
					break;
				}
			}
		}
	}

	protected virtual void AttackMovement()
	{
		Vector3 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		// This runs only when the target is beyond attack range, so from None the unit always
		// starts moving. It moves Farther if under 0.1 away, otherwise Closer.
		if (currentMovementType == EApproachMovementType.None)
		{
			if (distance < distanceNoneToFartherForAttack)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else
			{
				currentMovementType = EApproachMovementType.Closer;
			}
		}
		else if (currentMovementType == EApproachMovementType.Closer)
		{
			// While approaching, it tries a dash toward the target within ±45 degrees. Offsets run
			// from -45 to 36 degrees in 9-degree steps, and the first clear 2-unit raycast wins.
			if (CanDash && Avatar.CurrentDashModule != null && Avatar.CurrentDashModule.CanDash && (bool)Avatar.CurrentDashModule && Avatar.CurrentDashModule.CanDash && tryDashCheckTimer.Update(0f))
			{
				List<float> angleOffsets = new List<float>();
				float spreadAngle = 90f;
				float angleStep = spreadAngle / 10f;
				for (float offset = (0f - spreadAngle) * 0.5f; offset < spreadAngle * 0.5f; offset += angleStep)
				{
					angleOffsets.Add(offset);
				}
				angleOffsets.Shuffle();
				while (angleOffsets.Count > 0)
				{
					Vector3 dashDirection = BratavexUtility.GetVector3FromAngle(BratavexUtility.GetAngle(toTarget.normalized) + angleOffsets[0]);
					if (!Physics2D.Raycast(base.transform.position, dashDirection, 2f, CombatManager.BlockCharacterLayerMask))
					{
						Avatar.Stop();
						Avatar.Dash(base.transform.position + dashDirection * 2f);
						break;
					}
					angleOffsets.RemoveAt(0);
				}
			}
			if (distance <= distanceCloserToNoneForAttack)
			{
				currentMovementType = EApproachMovementType.None;
			}
		}
		else if (currentMovementType == EApproachMovementType.Farther && distance >= distanceFartherToNoneForAttack)
		{
			currentMovementType = EApproachMovementType.None;
		}
	}

	private IEnumerator BasicAttackCoroutine()
	{
		isNormalAttack = true;
		// The flags wrap the process so that IsAttacking stays true for its whole length and
		// blocks new attack decisions.
		yield return BasicAttackProcess();
		isNormalAttack = false;
		dashLockAfterAttackTimer.Ratio = Random.Range(0f, 1f);
	}

	protected virtual IEnumerator BasicAttackProcess()
	{
		// Short wind-up before steering is locked and the weapon starts attacking.
		yield return new WaitForSeconds(0.25f);
		Avatar.steeringSpeed = 0f;
		weaponUnit.StartAttack(0f);
		int combo = 0;
		while (combo < basicAttackCombo)
		{
			// Waits for OnBeginAttackAnimation to set the flag. Each animation start counts as one
			// combo hit, so the default of 3 ends after three.
			while (!isBasicAttackAnimation)
			{
				yield return null;
			}
			combo++;
			isBasicAttackAnimation = false;
		}
		weaponUnit.StopAttack();
		Avatar.steeringSpeed = 1f;
	}

	private IEnumerator SpecialAttackCoroutine()
	{
		isSpecialAttack = true;
		yield return SpecialAttackProcess();
		isSpecialAttack = false;
		dashLockAfterAttackTimer.Ratio = Random.Range(0f, 1f);
	}

	protected virtual IEnumerator SpecialAttackProcess()
	{
		weaponUnit.StartSpecialAttack();
		// With the default 2 seconds, the unit gives 1.75 s of input with steering and 0.25 s with
		// steering locked. It then releases the attack and recovers for 0.5 s before steering
		// returns, 2.5 s in all.
		yield return new WaitForSeconds(specialAttackInputTime - 0.25f);
		Avatar.steeringSpeed = 0f;
		yield return new WaitForSeconds(0.25f);
		weaponUnit.StopSpecialAttack();
		yield return new WaitForSeconds(0.5f);
		Avatar.steeringSpeed = 1f;
	}

	protected virtual void OnBeginAttackAnimation()
	{
		isBasicAttackAnimation = true;
		// Reset at every animation start, so the post-attack delay counts from the last swing.
		attackDelayTimer.Ratio = 0f;
	}
}
