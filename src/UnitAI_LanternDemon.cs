/*
 * Makes the lantern demon trail the most wounded friendly creature nearby instead of chasing the
 * enemy. A timer periodically rescans all creatures and picks the ally with the lowest HpRatio.
 * The path destination override then routes pathfinding to that ally. Movement keeps a band around
 * followAllyDistance, and with no ally it simply stands still.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAI_LanternDemon : UnitAI_NewBasic
{
	[Header("Lantern Demon")]
	public float allyCheckDistance = 20f;

	public float followAllyDistance = 3f;

	private Timer followAllyTargetUpdateTimer = new Timer(1f);

	private List<UnitAvatar> currentAllies = new List<UnitAvatar>();

	private UnitAvatar currentFollowAlly;

	private Unit_LanternDemon lanternDemon;

	private EApproachMovementType currentMovementType;

	protected override void Awake()
	{
		base.Awake();
		lanternDemon = GetComponent<Unit_LanternDemon>();
	}

	protected override Vector3 GetPathDestinationOnFoundEnemy()
	{
		if ((bool)currentFollowAlly)
		{
			return currentFollowAlly.transform.position;
		}
		return base.GetPathDestinationOnFoundEnemy();
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		Vector3 offset;
		// Time runs at double speed while no ally is followed. With the 1 s period, it searches
		// every 0.5 s when alone and re-picks every 1 s while following.
		if (followAllyTargetUpdateTimer.Update(Time.deltaTime * ((currentFollowAlly == null) ? 2f : 1f)))
		{
			// The previous choice is cleared first, so an ally that died or moved out of range is
			// dropped on this pass.
			currentFollowAlly = null;
			currentAllies.Clear();
			UnitAvatar[] allCreatures = CombatManager.Instance.AllCreatures;
			foreach (UnitAvatar unitAvatar in allCreatures)
			{
				// Skips destroyed entries, itself, the dead, anything farther than
				// allyCheckDistance (compared squared), non-friendly units and other lantern
				// demons.
				if (!unitAvatar || unitAvatar == Avatar || unitAvatar.IsDead || ((Vector2)(unitAvatar.transform.position - base.transform.position)).sqrMagnitude > allyCheckDistance * allyCheckDistance || GetRelation(unitAvatar) != ERelationBehaviour.Friendly || unitAvatar is Unit_LanternDemon || !(unitAvatar.gameObject != base.gameObject))
				{
					continue;
				}
				currentAllies.Add(unitAvatar);
			}
			if (currentAllies.Count > 0)
			{
				// Lowest HpRatio comes first. OrderBy is stable, so ties keep scan order.
				currentFollowAlly = currentAllies.OrderBy((UnitAvatar i) => i.HpRatio).ToArray()[0];
			}
		}
		if ((bool)currentFollowAlly)
		{
			offset = (Vector2)(currentFollowAlly.transform.position - base.transform.position);
			float distanceToAlly = offset.magnitude;
			// With the default 3, it retreats under 1.5 until 3 and approaches beyond 3 until 2.5.
			// It settles between 1.5 and 3 units from the ally.
			switch (currentMovementType)
			{
			case EApproachMovementType.None:
				if (distanceToAlly < followAllyDistance - 1.5f)
				{
					currentMovementType = EApproachMovementType.Farther;
				}
				else if (distanceToAlly > followAllyDistance)
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			case EApproachMovementType.Closer:
				if (distanceToAlly <= followAllyDistance - 0.5f)
				{
					currentMovementType = EApproachMovementType.None;
				}
				break;
			case EApproachMovementType.Farther:
				if (distanceToAlly >= followAllyDistance)
				{
					currentMovementType = EApproachMovementType.None;
				}
				break;
			}
		}
		else
		{
			currentMovementType = EApproachMovementType.None;
			offset = (Vector2)(CurrentTarget.transform.position - base.transform.position);
		}
		switch (currentMovementType)
		{
		case EApproachMovementType.None:
			Avatar.Stop();
			break;
		case EApproachMovementType.Farther:
			Avatar.Move(-offset);
			if (currentFollowAlly == null)
			{
				Avatar.Aim((Vector2)(base.transform.position - offset.normalized * 5f));
			}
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
				Avatar.Move(offset);
			}
			break;
		}
	}
}
