/*
 * Runs a demon knight's sword combo, started on the server and driven by weapon-animation events.
 * StartAttack sets the synced state, blocks movement and triggers the animation on all clients.
 * The clip's events then create per-step warnings, let the unit re-aim, fire each swing and end
 * the attack. steeringSpeed goes 0 at start, 0.5 on re-aim, 0 on fire and 1 at the end.
 * blockMoveByInput is raised once per attack and lowered once, either on the server at the end of
 * the attack or on cancel.
 */
using Mirror;
using UnityEngine;

public class Unit_KnightDemon : UnitAvatar
{
	public enum EState
	{
		Idle,
		Attack
	}

	[Header("Animation")]
	[SyncVar]
	public EState state;

	public Animator weaponAnimator;

	[Header("Attack")]
	public Transform swingPoint;

	public Transform swingWarningPoint;

	public NewWeaponFireData[] attackFireData;

	private UI_AOEWarning_MeleeAttackLine basicAttackWarning;

	private NewWeaponFireData currentBasicAttackWarningConnection;

	public Transform shoulderTransform;

	protected override void Update()
	{
		base.Update();
		// The warning and shoulder updates below affect visuals only, so a dedicated server skips
		// them.
		if (!base.isClient)
		{
			return;
		}
		float angle = BratavexUtility.GetAngle(CurrentLookingPosition, base.transform.position);
		if ((bool)basicAttackWarning && (bool)currentBasicAttackWarningConnection)
		{
			if (basicAttackWarning.IsSpawned)
			{
				// The warning length is the dash distance plus 80% of the projectile height at the
				// current aim. At creation it uses 50%, so the warning grows after the first
				// frame.
				Vector2 originalSize = new Vector2(0f, currentBasicAttackWarningConnection.CalculateAttackDashDistance());
				Vector2 projectileSize = currentBasicAttackWarningConnection.GetProjectileSize(angle);
				originalSize.x += projectileSize.x;
				originalSize.y += projectileSize.y * 0.8f;
				basicAttackWarning.transform.position = swingWarningPoint.position;
				basicAttackWarning.SetMatrix(originalSize, angle);
			}
			else
			{
				// A warning that has despawned on its own time also clears the fire-data link, so
				// later frames skip this block.
				basicAttackWarning = null;
				currentBasicAttackWarningConnection = null;
			}
		}
		shoulderTransform.eulerAngles = new Vector3(0f, 0f, angle);
	}

	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		// The move block is lowered only if StartAttack raised it, which keeps the counter
		// balanced.
		if (state == EState.Attack)
		{
			blockMoveByInput--;
		}
		state = EState.Idle;
	}

	[ClientRpc]
	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		steeringSpeed = 1f;
		if ((bool)basicAttackWarning)
		{
			basicAttackWarning.Despawn();
			basicAttackWarning = null;
		}
	}

	[Server]
	public void StartAttack()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void Unit_KnightDemon::StartAttack()' called when server was not active");
			return;
		}
		// A second call during an attack is ignored, so blockMoveByInput is raised only once per
		// attack.
		if (state == EState.Idle)
		{
			state = EState.Attack;
			blockMoveByInput++;
			Stop();
			RpcStartAttack();
		}
	}

	[ClientRpc]
	private void RpcStartAttack()
	{
		steeringSpeed = 0f;
		weaponAnimator.SetTrigger("Attack");
	}

	public void CreateWarningAni(int idx)
	{
		if (base.isClient)
		{
			Vector2 lookDirection = CurrentLookingPosition - (Vector2)base.transform.position;
			if ((bool)basicAttackWarning)
			{
				basicAttackWarning.Despawn();
				basicAttackWarning = null;
			}
			// The fire data for this combo step is set even when the warning is hidden, but Update
			// only uses it while a warning exists.
			currentBasicAttackWarningConnection = attackFireData[idx];
			if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
			{
				Vector2 originalSize = new Vector2(0f, currentBasicAttackWarningConnection.CalculateAttackDashDistance());
				float angleFromVector = BratavexUtility.GetAngleFromVector(lookDirection);
				Vector2 projectileSize = currentBasicAttackWarningConnection.GetProjectileSize(angleFromVector);
				originalSize.x += projectileSize.x;
				originalSize.y += projectileSize.y * 0.5f;
				basicAttackWarning = AOEWarningFactory.CreateAoe_MeleeAttackLine(swingWarningPoint.position, originalSize, angleFromVector, 0.35f, 0.12f, AOEWarningFactory.HostileWarningColor);
			}
		}
	}

	public void AllowReAimAni()
	{
		steeringSpeed = 0.5f;
	}

	public void FireAni(int idx)
	{
		steeringSpeed = 0f;
		Vector2 lookDirection = CurrentLookingPosition - (Vector2)base.transform.position;
		Vector2 swingPosition = swingPoint.position;
		// A host runs both branches, creating damage as the server and the swing effect as the
		// client.
		if (base.isServer)
		{
			attackFireData[idx].CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false, this, swingPosition, swingPosition + lookDirection);
		}
		if (base.isClient)
		{
			attackFireData[idx].CreateSwingFx(showDecal: false, swingPoint, swingPosition, new Vector3(0f, 0f, BratavexUtility.GetAngleFromVector(lookDirection)));
		}
	}

	public void EndAtkAni()
	{
		if (base.isServer && state == EState.Attack)
		{
			state = EState.Idle;
			blockMoveByInput--;
		}
		steeringSpeed = 1f;
	}
}
