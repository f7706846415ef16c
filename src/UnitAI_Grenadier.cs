/*
 * Runs the grenadier's combat turn. With patrol off, it paths toward the target until it has clear
 * sight and is within tryAttackRange, then stops and throws whenever the attack-speed-scaled timer
 * comes due. With enabledRandomPatrol on, it wanders in short random bursts, and it only closes in
 * or throws once the attack timer reports ready. EndRandomPatrol is the one place that ends a
 * wander and re-randomizes both patrol timers.
 */
using UnityEngine;

public class UnitAI_Grenadier : UnitAI_NewBasic
{
	[Header("Grenadier")]
	public float tryAttackRange = 6f;

	public Timer tryAttackTimer = new Timer(3f);

	private Timer raycastTimer = new Timer(0.166f);

	[Header("랜덤 움직임")]
	public bool enabledRandomPatrol;

	public Timer randomPatrolStartTimer = new Timer(4f);

	public Timer randomPatrolTimer = new Timer(1.5f);

	public bool canMoveWhileAttack;

	private bool randomPatrol;

	private bool canAttack;

	private Unit_Grenadier grenadier;

	protected override void Awake()
	{
		base.Awake();
		grenadier = GetComponent<Unit_Grenadier>();
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (grenadier.IsAttacking)
		{
			return;
		}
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
		if (!enabledRandomPatrol)
		{
			// When the target is out of sight or beyond range, it follows the path, moving to the
			// next node once within 0.5 units. It walks straight at the target when no path
			// exists.
			if (!canAttack || toTarget.magnitude > tryAttackRange)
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
					grenadier.Attack();
				}
			}
		}
		else
		{
			// In patrol mode, closing in and throwing wait until the attack is ready. Until then
			// only the wandering below moves the unit.
			if (tryAttackTimer.Check())
			{
				// With canMoveWhileAttack off, a visible target is attacked from any distance, and
				// only lost sight makes it approach.
				if (!canAttack || (canMoveWhileAttack && toTarget.magnitude > tryAttackRange))
				{
					if (randomPatrol)
					{
						EndRandomPatrol();
					}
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
				else if (tryAttackTimer.Update())
				{
					Avatar.Stop();
					tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
					grenadier.Attack();
				}
			}
			if (randomPatrol)
			{
				if (randomPatrolTimer.Update(Time.deltaTime))
				{
					EndRandomPatrol();
				}
			}
			else if (!(canMoveWhileAttack && tryAttackTimer.Check()) && randomPatrolStartTimer.Update(Time.deltaTime))
			{
				Avatar.Move(Random.insideUnitCircle);
				randomPatrol = true;
			}
		}
	}

	private void EndRandomPatrol()
	{
		Avatar.Stop();
		randomPatrol = false;
		randomPatrolStartTimer.Ratio = Random.Range(0f, 0.5f);
		randomPatrolTimer.Ratio = Random.Range(0f, 0.3f);
	}
}
