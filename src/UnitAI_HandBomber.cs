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
		float num = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * num);
		Vector2 vector = CurrentTarget.transform.position - base.transform.position;
		float magnitude = vector.magnitude;
		// This is hysteresis. From standing, it retreats under 1 unit and advances beyond 6;
		// advancing stops at 4 and retreating stops at 5.5. At 5 units it stays put, and at 7 it
		// advances until 4.
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			if (magnitude < 1f)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else if (magnitude > 6f)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (magnitude <= 4f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		case EApproachMovementType.Farther:
			if (magnitude >= 5.5f)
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
			Avatar.Move(-vector);
			break;
		case EApproachMovementType.Closer:
			if (IsPathAvailable)
			{
				Vector2 vector2 = CurrentPathNode - base.transform.position;
				if (vector2.magnitude < 0.5f)
				{
					MoveNextPathNode();
				}
				else
				{
					Avatar.Move(vector2);
				}
			}
			else
			{
				Avatar.Move(vector);
			}
			break;
		}
	}
}
