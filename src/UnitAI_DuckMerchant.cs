/*
 * Controls a ranged foe that attacks when its timer, scaled by attack speed, is ready and the
 * target is within tryAttackRange with no tiles in between. Otherwise it paths toward the target.
 * While the timer is still charging, it now and then drifts in a random direction for a short
 * spell. Nothing runs while the unit is mid-attack.
 */
using UnityEngine;

public class UnitAI_DuckMerchant : UnitAI_NewBasic
{
	private Unit_DuckMerchant duckMerchant;

	[Header("Duck Merchant")]
	public float tryAttackRange = 6f;

	public Timer tryAttackTimer = new Timer(2.5f);

	private bool canAttack;

	/// <summary>
	/// The line-of-sight result is refreshed only when this fires, so canAttack can lag behind the
	/// target's position by up to that interval.
	/// </summary>
	private Timer raycastTimer = new Timer(0.166f);

	[Header("랜덤 움직임")]
	public Timer randomPatrolStartTimer = new Timer(4f);

	public Timer randomPatrolTimer = new Timer(1.5f);

	private bool randomPatrol;

	public override bool Weaved()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		duckMerchant = GetComponent<Unit_DuckMerchant>();
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (!duckMerchant.IsAttacking)
		{
			float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
			tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
			Vector2 toTarget = (Vector2)(CurrentTarget.transform.position - base.transform.position);
			if (raycastTimer.Update(Time.deltaTime))
			{
				// A tile hit anywhere between the unit and the target blocks the attack.
				if ((bool)Physics2D.Raycast(base.transform.position, toTarget.normalized, toTarget.magnitude, CombatManager.TileLayerMask))
				{
					canAttack = false;
				}
				else
				{
					canAttack = true;
				}
			}
			if (tryAttackTimer.Check())
			{
				if (!canAttack || toTarget.magnitude > tryAttackRange)
				{
					if (randomPatrol)
					{
						EndRandomPatrol();
					}
					if (IsPathAvailable)
					{
						Vector2 toPathNode = (Vector2)(CurrentPathNode - base.transform.position);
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
				else if (tryAttackTimer.Update(0f))
				{
					Avatar.Stop();
					// A random Ratio after each attack staggers when the next attempt comes.
					tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
					duckMerchant.Attack();
				}
			}
			if (randomPatrol)
			{
				if (randomPatrolTimer.Update(Time.deltaTime))
				{
					EndRandomPatrol();
				}
			}
			else
			{
				// A patrol starts only while the attack is not ready and the start timer fires.
				// Random.insideUnitCircle gives a random direction of length under 1.
				if (tryAttackTimer.Check() || !randomPatrolStartTimer.Update(Time.deltaTime))
				{
					return;
				}
				Avatar.Move(Random.insideUnitCircle);
				randomPatrol = true;
			}
		}
	}

	private void EndRandomPatrol()
	{
		Avatar.Stop();
		randomPatrol = false;
		// Both timers get random Ratios, so the next wander begins and ends at varying times.
		randomPatrolStartTimer.Ratio = Random.Range(0f, 0.5f);
		randomPatrolTimer.Ratio = Random.Range(0f, 0.3f);
	}
}
