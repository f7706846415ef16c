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
		float num = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * num);
		Vector2 vector = CurrentTarget.transform.position - base.transform.position;
		float magnitude = vector.magnitude;
		switch (currentMovementType)
		{
		// When not ready, it retreats below 3 and advances at 8 or more; advancing stops at 4 and
		// retreating stops at 6. When ready, it retreats only below 0.1 (until 2) and advances
		// beyond tryAttackRange until back within it.
		case EApproachMovementType.None:
			if (!tryAttackTimer.Check())
			{
				if (magnitude < 3f)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else if (magnitude >= 8f)
				{
					currentMovementType = EApproachMovementType.Closer;
				}
			}
			else if (magnitude < 0.1f)
			{
				currentMovementType = EApproachMovementType.Farther;
			}
			else if (magnitude > tryAttackRange)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (!tryAttackTimer.Check())
			{
				if (magnitude <= 4f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (magnitude <= tryAttackRange)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		case EApproachMovementType.Farther:
			if (!tryAttackTimer.Check())
			{
				if (magnitude >= 6f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (magnitude >= 2f)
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
			Avatar.Move(-vector);
			// While reloading, it aims at a point 5 units behind itself, away from the target, so
			// it faces the way it retreats.
			if (!tryAttackTimer.Check())
			{
				Avatar.Aim((Vector2)base.transform.position - vector.normalized * 5f);
			}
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
		if (magnitude < tryAttackRange && tryAttackTimer.Update())
		{
			Avatar.ForceAimToPosition(CurrentTarget.transform.position);
			tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
			howitzer.Attack(CurrentTarget);
		}
	}
}
