/*
 * Runs a healer foe that every couple of seconds picks the living ally with the lowest HpRatio. It
 * either stays near that ally to heal it or, with no ally, keeps its distance from the enemy.
 * Distances are turned into a None, Closer or Farther state with separate enter and leave
 * thresholds, so the unit does not flip every frame. One switch at the end turns that state into a
 * stop, a retreat or path-following. The heal attempt timer, scaled by attack speed, decides
 * whether the doctor hangs back or moves in to heal.
 */
using System.Linq;
using UnityEngine;

public class UnitAI_Doctor : UnitAI_NewBasic
{
	[Header("Doctor")]
	public Timer tryAttackTimer = new Timer(3f);

	private Timer healingTargetUpdateTimer = new Timer(2f);

	private UnitAvatar currentHealing;

	private System.Collections.Generic.List<UnitAvatar> currentAllies = new System.Collections.Generic.List<UnitAvatar>();

	private Unit_Doctor doctor;

	private EApproachMovementType currentMovementType;

	public override bool Weaved()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		doctor = GetComponent<Unit_Doctor>();
		// A random starting Ratio keeps doctors spawned together from trying to heal in step.
		tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
	}

	protected override Vector3 GetPathDestinationOnFoundEnemy()
	{
		// Closer movement then paths toward the healing target instead of the enemy.
		if ((bool)currentHealing)
		{
			return currentHealing.transform.position;
		}
		return base.GetPathDestinationOnFoundEnemy();
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
		tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);
		// With no healing target the search timer runs at double speed, so a fresh ally is looked
		// for sooner.
		if (healingTargetUpdateTimer.Update(Time.deltaTime * ((currentHealing == null) ? 2f : 1f)))
		{
			currentHealing = null;
			currentAllies.Clear();
			foreach (UnitAvatar item in CombatManager.Instance.GetAllCreatureInFaction(doctor.faction))
			{
				// Skips dead or destroyed units and the doctor itself. It also skips the leader
				// when isIgnoreLeader is set, and other doctors when isIgnoreOtherDoctor is set.
				if ((bool)item && !item.IsDead && (!doctor.isIgnoreLeader || !(Avatar.NetworkLeader != null) || !(Avatar.NetworkLeader == item)) && (!doctor.isIgnoreOtherDoctor || !(item is Unit_Doctor)) && item.gameObject != base.gameObject)
				{
					currentAllies.Add(item);
				}
			}
			if (currentAllies.Count > 0)
			{
				// Sorts by HpRatio in ascending order, so the most wounded ally is chosen, and
				// LINQ's stable sort keeps faction order on ties.
				currentHealing = (from i in currentAllies
					orderby i.HpRatio
					select i).ToArray()[0];
			}
		}
		Vector3 offset;
		if ((bool)currentHealing)
		{
			offset = (Vector2)(currentHealing.transform.position - base.transform.position);
			float distanceToAlly = offset.magnitude;
			if (currentMovementType == EApproachMovementType.None)
			{
				// While a heal is not ready, the doctor holds a 2–6 band: it retreats under 2
				// until 3 away, and approaches beyond 6 until within 2. Once ready, it closes in
				// past 1.33 and stops at 0.9, backing off only under 0.1 until 1.5 away.
				if (!tryAttackTimer.Check())
				{
					if (distanceToAlly < 2f)
					{
						currentMovementType = EApproachMovementType.Farther;
					}
					else if (distanceToAlly > 6f)
					{
						currentMovementType = EApproachMovementType.Closer;
					}
				}
				else if (distanceToAlly < 0.1f)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else if (distanceToAlly > 1.33f)
				{
					currentMovementType = EApproachMovementType.Closer;
				}
			}
			else if (currentMovementType == EApproachMovementType.Closer)
			{
				if (!tryAttackTimer.Check())
				{
					if (distanceToAlly <= 2f)
					{
						currentMovementType = EApproachMovementType.None;
					}
				}
				else if (distanceToAlly <= 0.9f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (currentMovementType == EApproachMovementType.Farther)
			{
				if (!tryAttackTimer.Check())
				{
					if (distanceToAlly >= 3f)
					{
						currentMovementType = EApproachMovementType.None;
					}
				}
				else if (distanceToAlly >= 1.5f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			// A heal starts only within 1.33 of the ally. The timer's Ratio is then re-rolled to
			// 0–0.3.
			if (distanceToAlly < 1.33f && tryAttackTimer.Update(0f))
			{
				tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
				doctor.StartHeal();
			}
		}
		else
		{
			offset = (Vector2)(CurrentTarget.transform.position - base.transform.position);
			float distanceToEnemy = offset.magnitude;
			// Kites the enemy: it retreats under 3 until 6 away, approaches from 8 until within 4,
			// and idles in between.
			if (currentMovementType == EApproachMovementType.None)
			{
				if (distanceToEnemy < 3f)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else if (distanceToEnemy >= 8f)
				{
					currentMovementType = EApproachMovementType.Closer;
				}
			}
			else if (currentMovementType == EApproachMovementType.Closer)
			{
				if (distanceToEnemy <= 4f)
				{
					currentMovementType = EApproachMovementType.None;
				}
			}
			else if (currentMovementType == EApproachMovementType.Farther && distanceToEnemy >= 6f)
			{
				currentMovementType = EApproachMovementType.None;
			}
		}
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			Avatar.Stop();
			break;
		case EApproachMovementType.Farther:
			Avatar.Move(-offset);
			if (currentHealing == null)
			{
				// Faces a point 5 units away on the side opposite the enemy, the direction it is
				// fleeing.
				Avatar.Aim(base.transform.position - offset.normalized * 5f);
			}
			break;
		case EApproachMovementType.Closer:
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
				Avatar.Move(offset);
			}
			break;
		}
	}
}
