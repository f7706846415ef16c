/*
 * Positions the howitzer around its target using two sets of distances, chosen by whether
 * tryAttackTimer reports ready. It fires once the target is inside tryAttackRange and the timer
 * comes due. While reloading it keeps a wider band; when ready it walks in to range. The turn is
 * skipped while the howitzer is in its attack state.
 */
using UnityEngine;

public class UnitAI_Howitzer : UnitAI_NewBasic
{
	[Header("Howitzer")]
	public float tryAttackRange = 6f;

	public Timer tryAttackTimer = new Timer(3f);

	private Unit_Howitzer howitzer;

	private EApproachMovementType currentMovementType;

	protected override void Awake()
	{
		base.Awake();
		howitzer = GetComponent<Unit_Howitzer>();
		// The starting Ratio is fixed here, unlike the random 0 to 0.3 reset after each shot.
		tryAttackTimer.Ratio = 0.7f;
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (howitzer.state == Unit_Howitzer.EState.Attack)
		{
			return;
		}
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		switch (currentMovementType)
		{
		// When not ready, it retreats below 3 and advances at 8 or more; advancing stops at 4 and
		// retreating stops at 6. When ready, it retreats only below 0.1 (until 2) and advances
		// beyond tryAttackRange until back within it.
		case EApproachMovementType.None:
			if (!tryAttackTimer.Check())
			{
				if (distance < 3f)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else if (distance >= 8f)
				{
					currentMovementType = EApproachMovementType.Closer;
				}
			}
			else if (distance < 0.1f)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else if (distance > tryAttackRange)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (!tryAttackTimer.Check())
			{
				if (distance <= 4f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (distance <= tryAttackRange)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		case EApproachMovementType.Farther:
			if (!tryAttackTimer.Check())
			{
				if (distance >= 6f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (distance >= 2f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		}
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			Avatar.Stop();
			break;
		case EApproachMovementType.Farther:
			Avatar.Move(-toTarget);
			// While reloading, it aims at a point 5 units behind itself, away from the target, so
			// it faces the way it retreats.
			if (!tryAttackTimer.Check())
			{
				Avatar.Aim((Vector2)base.transform.position - toTarget.normalized * 5f);
			}
			break;
		case EApproachMovementType.Closer:
			if (IsPathAvailable)
			{
				Vector2 toPathNode = CurrentPathNode - base.transform.position;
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
		if (distance < tryAttackRange && tryAttackTimer.Update())
		{
			Avatar.ForceAimToPosition(CurrentTarget.transform.position);
			tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
			howitzer.Attack(CurrentTarget);
		}
	}
}
