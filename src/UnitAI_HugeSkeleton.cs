/*
 * Chooses the huge skeleton's attack once its scaled timer is ready. It swings in melee when the
 * target is within attackTryDistance. Otherwise it hand-stomps, but only if it has clear sight
 * within attackLimitDistance and no stomp is already firing. This class gives it no movement, and
 * it waits while any action other than 0 runs.
 */
using UnityEngine;

public class UnitAI_HugeSkeleton : UnitAI_NewBasic
{
	protected Unit_HugeSkeleton hugeSkeleton;

	public Timer tryAttackTimer = new Timer(3f);

	public Timer raycastTimer = new Timer(0.166f);

	private bool canAttack;

	[Header("Distance")]
	public float attackTryDistance = 5f;

	public float attackLimitDistance = 15f;

	protected override void Awake()
	{
		base.Awake();
		tryAttackTimer.Ratio = 0.5f;
		hugeSkeleton = GetComponent<Unit_HugeSkeleton>();
		// The period is scaled by 0.5 to 1.25, so 3 s becomes 1.5 to 3.75 s. The Ratio set above
		// is replaced on the next line.
		tryAttackTimer.time = tryAttackTimer.time * Random.Range(0.5f, 1.25f);
		tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (hugeSkeleton.currentAction != 0)
		{
			return;
		}
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		if (raycastTimer.Update(Time.deltaTime))
		{
			if (Physics2D.Raycast(base.transform.position, toTarget.normalized, toTarget.magnitude, CombatManager.TileLayerMask))
			{
				canAttack = false;
			}
			else
			{
				canAttack = true;
			}
		}
		if (distance > attackLimitDistance)
		{
			canAttack = false;
		}
		if (tryAttackTimer.Check())
		{
			if (distance < attackTryDistance)
			{
				hugeSkeleton.MeleeAttack();
				tryAttackTimer.Ratio = 0f;
			}
			else if (canAttack && !hugeSkeleton.IsHandStompFiring)
			{
				hugeSkeleton.HandStomp(CurrentTarget);
				tryAttackTimer.Ratio = 0f;
			}
		}
	}
}
