/*
 * Keeps the hand bomber at a middle distance from its target. It throws whenever the
 * attack-speed-scaled timer comes due, whether or not it is moving and with no line-of-sight
 * check. A three-state approach mode decides each frame whether it stops, backs straight away or
 * follows the path in.
 */
using UnityEngine;

public class UnitAI_HandBomber : UnitAI_NewBasic
{
	public float tryAttackRange = 6f;

	public Timer tryAttackTimer = new Timer(3f);

	private Unit_HandBomber handBomber;

	private EApproachMovementType currentMovementType;

	protected override void Awake()
	{
		base.Awake();
		handBomber = GetComponent<Unit_HandBomber>();
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		// This is hysteresis. From standing, it retreats under 1 unit and advances beyond 6;
		// advancing stops at 4 and retreating stops at 5.5. At 5 units it stays put, and at 7 it
		// advances until 4.
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			if (distance < 1f)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else if (distance > 6f)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (distance <= 4f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		case EApproachMovementType.Farther:
			if (distance >= 5.5f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		}
		if (tryAttackTimer.Update())
		{
			tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
			handBomber.Attack();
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
	}
}
