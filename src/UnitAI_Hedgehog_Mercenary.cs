/*
 * Moves the hedgehog mercenary toward its target and fires on a randomized, attack-speed-scaled
 * timer. It only fires when the target is closer than 6.5 units. The whole turn is skipped while
 * its attack state is active.
 */
using UnityEngine;

public class UnitAI_Hedgehog_Mercenary : UnitAI_NewBasic
{
	public Timer tryAttackTimer = new Timer(3f);

	private Unit_Hedgehog_Mercenary avatar;

	private EApproachMovementType currentMovementType;

	protected override void Awake()
	{
		base.Awake();
		avatar = GetComponent<Unit_Hedgehog_Mercenary>();
		tryAttackTimer.Ratio = Random.Range(0f, 0.75f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (avatar.CurrentState == Unit_Hedgehog_Mercenary.EState.Attack)
		{
			return;
		}
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		// It advances once the target is beyond 9 units and stops at 6.5, which is the same
		// distance below which attacks are allowed, so it halts just inside range. Between 6.5 and
		// 9 it keeps whatever mode it was in.
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			if (distance > 9f)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (distance <= 6.5f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		}
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		if (distance < 6.5f && tryAttackTimer.Update())
		{
			avatar.Attack();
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
