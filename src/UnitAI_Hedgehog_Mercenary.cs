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
		Vector2 vector = CurrentTarget.transform.position - base.transform.position;
		float magnitude = vector.magnitude;
		// It advances once the target is beyond 9 units and stops at 6.5, which is the same
		// distance below which attacks are allowed, so it halts just inside range. Between 6.5 and
		// 9 it keeps whatever mode it was in.
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			if (magnitude > 9f)
			{
				currentMovementType = EApproachMovementType.Closer;
			}
			break;
		case EApproachMovementType.Closer:
			if (magnitude <= 6.5f)
			{
				currentMovementType = EApproachMovementType.None;
			}
			break;
		}
		float num = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * num);
		if (magnitude < 6.5f && tryAttackTimer.Update())
		{
			avatar.Attack();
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
