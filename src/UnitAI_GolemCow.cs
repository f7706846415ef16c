/*
 * Drives the golem cow once it has a target. It walks toward the target until nothing on the tile
 * layer lies between them, then stands still and charges on a randomized timer. It skips its turn
 * while an attack is playing. Line of sight is sampled every 0.166 s and cached in canAttack
 * between samples.
 */
using UnityEngine;

public class UnitAI_GolemCow : UnitAI_NewBasic
{
	public Timer tryAttackTimer = new Timer(3f);

	private Timer raycastTimer = new Timer(0.166f);

	private bool canAttack;

	private Unit_GolemCow golemCow;

	protected override void Awake()
	{
		base.Awake();
		golemCow = GetComponent<Unit_GolemCow>();
		// The start is randomized so golems created together do not charge in step.
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (golemCow.IsAttacking)
		{
			return;
		}
		// A bonus attack speed of 50 gives 1.5, so the timer fills 1.5 times faster.
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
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
		if (!canAttack)
		{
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
		}
		else if (canAttack)
		{
			Avatar.Stop();
			if (tryAttackTimer.Update())
			{
				tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
				golemCow.ChargeAttack();
			}
		}
	}
}
