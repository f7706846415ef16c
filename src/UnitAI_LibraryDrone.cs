/*
 * Drives the library drone. At peace it wanders in short random bursts. Once an enemy is found, it
 * drops the wander and paths toward the target. It stops to fire only with clear sight, within
 * tryAttackRange and not on a pit. Sight and the pit test each run on their own short timer and
 * are cached between samples. The turn is skipped while an attack is playing.
 */
using UnityEngine;

public class UnitAI_LibraryDrone : UnitAI_NewBasic
{
	[Header("랜덤 움직임")]
	public bool enabledRandomPatrol;

	public float tryAttackRange = 6f;

	public Timer tryAttackTimer = new Timer(2f);

	public Timer randomPatrolStartTimer = new Timer(2f);

	public Timer randomPatrolTimer = new Timer(1f);

	private bool randomPatrol;

	private bool canAttack;

	private Timer raycastTimer = new Timer(0.166f);

	private bool isOnPit;

	private Timer pitCheckTimer = new Timer(0.2f);

	private Unit_LibraryDrone drone;

	private RaycastHit2D[] hits = new RaycastHit2D[2];

	protected override void Awake()
	{
		base.Awake();
		drone = GetComponent<Unit_LibraryDrone>();
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override void OnAIUpdate_PeacefulState()
	{
		base.OnAIUpdate_PeacefulState();
		if (randomPatrol)
		{
			if (randomPatrolTimer.Update(Time.deltaTime))
			{
				EndRandomPatrol();
			}
			return;
		}
		if (!randomPatrolStartTimer.Update(Time.deltaTime))
		{
			return;
		}
		Vector2 insideUnitCircle = Random.insideUnitCircle;
		// Probes 1.25 units in the chosen direction against the character-blocking layer. If
		// blocked, Ratio is set to 0.9 so another direction is tried soon.
		if ((bool)Physics2D.Raycast(base.transform.position, insideUnitCircle, 1.25f, CombatManager.BlockCharacterLayerMask))
		{
			randomPatrolStartTimer.Ratio = 0.9f;
			return;
		}
		Avatar.Move(insideUnitCircle);
		randomPatrol = true;
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (!drone.IsAttacking)
		{
			if (randomPatrol)
			{
				EndRandomPatrol();
			}
			float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
			tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
			Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
			if (raycastTimer.Update(Time.deltaTime))
			{
				// Only the hit count matters here, so a two-slot buffer is reused for each sample.
				if (Physics2D.RaycastNonAlloc(base.transform.position, toTarget.normalized, hits, toTarget.magnitude, CombatManager.TileLayerMask) > 0)
				{
					canAttack = false;
				}
				else
				{
					canAttack = true;
				}
			}
			if (pitCheckTimer.Update(Time.deltaTime))
			{
				// A zero-length circle cast of radius 1/16 acts as an overlap test at its own
				// position. While it overlaps the character-blocking layer, the drone keeps moving
				// along the path instead of stopping to attack.
				if ((bool)Physics2D.CircleCast(base.transform.position, 1f / 16f, Vector2.zero, 0f, CombatManager.BlockCharacterLayerMask))
				{
					isOnPit = true;
				}
				else
				{
					isOnPit = false;
				}
			}
			if (!canAttack || toTarget.magnitude > tryAttackRange || isOnPit)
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
					drone.StartAttack();
				}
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
