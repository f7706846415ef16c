/*
 * Steers the knight demon with approach and retreat modes. Their distances switch between an idle
 * set, used while tryAttackTimer is not ready, and an attack set once it is. When ready, it closes
 * in to distanceCloserToNoneForAttack and starts its attack, then holds still for a short random
 * pause before moving again. The turn is skipped while the demon's state is anything but 0. Gizmos
 * draw the active set's rings in the editor.
 */
using UnityEngine;

public class UnitAI_KnightDemon : UnitAI_NewBasic
{
	public Unit_KnightDemon knightDemon;

	public Timer tryAttackTimer = new Timer(3f);

	/// <summary>
	/// This is set when an attack starts. While it is true, the mode is forced to None and the
	/// attack timer does not advance.
	/// </summary>
	[Header("Waiting After Attack")]
	private bool isWatingAfterAttack;

	private Timer waitingTimer = new Timer(1f);

	[Header("Distance")]
	public bool gizmosDrawForAttack;

	public float distanceNoneToFartherForIdle = 0.66f;

	public float distanceFartherToNoneForIdle = 2.2f;

	public float distanceNoneToCloserForIdle = 6f;

	public float distanceCloserToNoneForIdle = 4f;

	public float distanceNoneToFartherForAttack = 0.1f;

	public float distanceFartherToNoneForAttack = 1.5f;

	public float distanceNoneToCloserForAttack = 2f;

	public float distanceCloserToNoneForAttack = 1.5f;

	private EApproachMovementType currentMovementType;

	/// <summary>
	/// Yellow rings show where retreating starts and stops, and white rings show the same for
	/// approaching. gizmosDrawForAttack picks which set is drawn.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		if (gizmosDrawForAttack)
		{
			Gizmos.DrawWireSphere(base.transform.position, distanceFartherToNoneForAttack);
			Gizmos.DrawWireSphere(base.transform.position, distanceNoneToFartherForAttack);
		}
		else
		{
			Gizmos.DrawWireSphere(base.transform.position, distanceFartherToNoneForIdle);
			Gizmos.DrawWireSphere(base.transform.position, distanceNoneToFartherForIdle);
		}
		Gizmos.color = Color.white;
		if (gizmosDrawForAttack)
		{
			Gizmos.DrawWireSphere(base.transform.position, distanceNoneToCloserForAttack);
			Gizmos.DrawWireSphere(base.transform.position, distanceCloserToNoneForAttack);
		}
		else
		{
			Gizmos.DrawWireSphere(base.transform.position, distanceNoneToCloserForIdle);
			Gizmos.DrawWireSphere(base.transform.position, distanceCloserToNoneForIdle);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Randomizes each demon's period by 0.5 to 1.25 and also its Ratio, so a group spreads out
		// its attacks.
		tryAttackTimer.time = tryAttackTimer.time * Random.Range(0.5f, 1.25f);
		tryAttackTimer.Ratio = Random.Range(0.25f, 0.75f);
		waitingTimer.time = Random.Range(0.3f, 0.5f);
		waitingTimer.SetTimer();
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		if (knightDemon.state != 0)
		{
			return;
		}
		Vector2 toTarget = CurrentTarget.transform.position - base.transform.position;
		float distance = toTarget.magnitude;
		if (isWatingAfterAttack)
		{
			currentMovementType = EApproachMovementType.None;
			if (waitingTimer.Update(Time.deltaTime))
			{
				isWatingAfterAttack = false;
			}
		}
		else
		{
			float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
			tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
			switch (currentMovementType)
			{
			// With the idle set, it retreats under 0.66 until 2.2 and approaches over 6 until 4,
			// so it hovers between them. With the attack set, any distance of 0.1 or more switches
			// it to approaching.
			case EApproachMovementType.None:
				if (!tryAttackTimer.Check())
				{
					if (distance < distanceNoneToFartherForIdle)
					{
						currentMovementType = EApproachMovementType.Farther;
					}
					else if (distance > distanceNoneToCloserForIdle)
					{
						currentMovementType = EApproachMovementType.Closer;
					}
				}
				else if (distance < distanceNoneToFartherForAttack)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			case EApproachMovementType.Closer:
				if (!tryAttackTimer.Check())
				{
					if (distance <= distanceCloserToNoneForIdle)
					{
						currentMovementType = EApproachMovementType.None;
					}
				}
				else if (distance <= distanceCloserToNoneForAttack)
				{
					currentMovementType = EApproachMovementType.None;
				}
				break;
			case EApproachMovementType.Farther:
				if (!tryAttackTimer.Check())
				{
					if (distance >= distanceFartherToNoneForIdle)
					{
						currentMovementType = EApproachMovementType.None;
					}
				}
				else if (distance >= distanceFartherToNoneForAttack)
				{
					currentMovementType = EApproachMovementType.None;
				}
				break;
			}
		}
		// This check runs even during the pause, but the timer was not fed then. Starting an
		// attack opens a new pause of 0.25 to 0.4 s.
		if (distance < distanceCloserToNoneForAttack && tryAttackTimer.Update())
		{
			isWatingAfterAttack = true;
			waitingTimer.time = Random.Range(0.25f, 0.4f);
			waitingTimer.SetTimer();
			knightDemon.StartAttack();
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
