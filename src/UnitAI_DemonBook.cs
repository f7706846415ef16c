/*
 * Drives an elite foe that, once an interval timer scaled by attack speed fires, draws one of five
 * attack patterns from a weighted bag and triggers it on the sibling Unit_DemonBook component when
 * in range. Without a boss environment the unit walks: it approaches along the path for a pending
 * pattern, or backs off briefly from a nearby target while idle. With a boss environment it skips
 * walking and hands each pattern to StartFastMove, with the pattern as the arrival callback.
 * actionCommand and currentMovementType persist between frames and carry the pending choice and
 * movement state.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnitAI_DemonBook : UnitAI_NewBasic
{
	private Unit_DemonBook demonBook;

	[Header("Demon Book")]
	public Timer patternIntervalTimer = new Timer(2f);

	public float fartherDistance = 1.75f;

	/// <summary>
	/// Governs idle stepping back: it gates when a retreat may start and caps how long it lasts,
	/// and its length is re-rolled to 0.75–1.25 after each switch.
	/// </summary>
	private Timer moveStopTimer = new Timer(1f, false, false);

	/// <summary>
	/// Bag of pattern ids drawn without replacement and refilled only when empty, so every weighted
	/// entry is used before any refill.
	/// </summary>
	public List<int> patterns = new List<int>();

	/// <summary>
	/// Pending pattern id, or -1 while idle and waiting for patternIntervalTimer.
	/// </summary>
	private int actionCommand = -1;

	[Header("Pattern : Smash")]
	public float smashAttackDistance = 2f;

	[Header("Pattern : Push")]
	public float pushAttackDistance = 4f;

	[Header("Pattern : Dash")]
	public float dashAttackDistance = 2f;

	[Header("Pattern : Packman")]
	public float packmanAttackDistance = 4f;

	private EApproachMovementType currentMovementType;

	public override bool Weaved()
	{
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		demonBook = GetComponent<Unit_DemonBook>();
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		// While the book cannot attack, no pattern is chosen and no movement command is issued
		// this frame.
		if (!demonBook.CanAttack)
		{
			return;
		}
		Vector2 toTarget = (Vector2)(CurrentTarget.transform.position - base.transform.position);
		if (actionCommand == -1)
		{
			// Attack-speed multiplier: a bonus of 50 gives 1.5, so the interval timer advances 1.5
			// times faster than real time.
			float attackSpeedMultiplier = (float)(100 + Avatar.GetBonusAttackSpeed()) / 100f;
			if (patternIntervalTimer.Update(Time.deltaTime * attackSpeedMultiplier))
			{
				if (patterns.Count == 0)
				{
					// Weights per refill are smash 2, push 2, circle push 1, dash 2 and packman 1,
					// out of 8 draws.
					patterns.Clear();
					patterns.Add(0);
					patterns.Add(0);
					patterns.Add(1);
					patterns.Add(1);
					patterns.Add(2);
					patterns.Add(3);
					patterns.Add(3);
					patterns.Add(4);
				}
				actionCommand = patterns.GetRandom();
				// List.Remove drops only the first matching entry, so the other copy of a doubled
				// id stays for a later draw.
				patterns.Remove(actionCommand);
				// Resets the retreat timer so idle stepping back starts fresh after the pattern
				// finishes.
				moveStopTimer.SetTimer(0f);
			}
		}
		if (demonBook.bossEnvironmentOnServer == null)
		{
			switch (actionCommand)
			{
			case -1:
				// A retreat begins only when the timer fires and the target is nearer than
				// fartherDistance. It ends once the target is 1.5 times that away (2.625 with the
				// default 1.75) or the timer fires again.
				if (currentMovementType == EApproachMovementType.None)
				{
					if (moveStopTimer.Update(Time.deltaTime) && toTarget.magnitude < fartherDistance)
					{
						currentMovementType = EApproachMovementType.Farther;
						moveStopTimer.SetTimer(0f);
						moveStopTimer.time = Random.Range(0.75f, 1.25f);
					}
				}
				else if (toTarget.magnitude >= fartherDistance * 1.5f || moveStopTimer.Update(Time.deltaTime))
				{
					currentMovementType = EApproachMovementType.None;
					moveStopTimer.SetTimer(0f);
					moveStopTimer.time = Random.Range(0.75f, 1.25f);
				}
				break;
			case 0:
				// Out of range, the state becomes Closer and the movement switch below walks
				// toward the target. In range, the pattern fires and the unit returns to idle.
				if (toTarget.magnitude <= smashAttackDistance)
				{
					demonBook.SmashPattern();
					actionCommand = -1;
					currentMovementType = EApproachMovementType.None;
				}
				else
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			case 1:
				if (toTarget.magnitude <= pushAttackDistance)
				{
					demonBook.PushPattern();
					actionCommand = -1;
					currentMovementType = EApproachMovementType.None;
				}
				else
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			case 2:
				// Circle push needs no range, so it fires on the frame it is drawn.
				demonBook.CirclePushPattern();
				actionCommand = -1;
				currentMovementType = EApproachMovementType.None;
				break;
			case 3:
				if (toTarget.magnitude <= dashAttackDistance)
				{
					demonBook.DashPattern();
					actionCommand = -1;
					currentMovementType = EApproachMovementType.None;
				}
				else
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			case 4:
				if (toTarget.magnitude <= packmanAttackDistance)
				{
					demonBook.PackmanMovePattern();
					actionCommand = -1;
					currentMovementType = EApproachMovementType.None;
				}
				else
				{
					currentMovementType = EApproachMovementType.Closer;
				}
				break;
			}
			if (actionCommand != 2)
			{
				switch (currentMovementType)
				{
				case EApproachMovementType.None:
					Avatar.Stop();
					break;
				case EApproachMovementType.Farther:
					Avatar.Move(-toTarget);
					break;
				case EApproachMovementType.Closer:
				{
					// A path node within 0.5 units counts as reached, and the next one is taken
					// instead of moving this frame. With no path the unit heads straight for the
					// target.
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
					break;
				}
				}
			}
		}
		else
		{
			// Idle spacing works as in the walking branch, but only None and Farther are turned
			// into motion here.
			if (actionCommand == -1)
			{
				if (currentMovementType == EApproachMovementType.None)
				{
					if (moveStopTimer.Update(Time.deltaTime) && toTarget.magnitude < fartherDistance)
					{
						currentMovementType = EApproachMovementType.Farther;
						moveStopTimer.SetTimer(0f);
						moveStopTimer.time = Random.Range(0.75f, 1.25f);
					}
				}
				else if (toTarget.magnitude >= fartherDistance * 1.5f || moveStopTimer.Update(Time.deltaTime))
				{
					currentMovementType = EApproachMovementType.None;
					moveStopTimer.SetTimer(0f);
					moveStopTimer.time = Random.Range(0.75f, 1.25f);
				}
				switch (currentMovementType)
				{
				case EApproachMovementType.None:
					Avatar.Stop();
					break;
				case EApproachMovementType.Farther:
					Avatar.Move(-toTarget);
					break;
				}
			}
			else
			{
				// Direction from the target toward the environment. Each destination lies on that
				// side of the target at the pattern's distance: with the environment at (0,0), the
				// target at (4,0) and a smash distance of 2, the destination is (2,0).
				Vector3 targetToArena = demonBook.bossEnvironmentOnServer.transform.position - CurrentTarget.transform.position;
				switch (actionCommand)
				{
				case 0:
					demonBook.StartFastMove(CurrentTarget.transform.position + targetToArena.normalized * smashAttackDistance, delegate
					{
						demonBook.SmashPattern();
					});
					break;
				case 1:
					demonBook.StartFastMove(CurrentTarget.transform.position + targetToArena.normalized * pushAttackDistance, delegate
					{
						demonBook.PushPattern();
					});
					break;
				case 2:
					// Circle push travels to the environment's own position instead.
					demonBook.StartFastMove(demonBook.bossEnvironmentOnServer.transform.position, delegate
					{
						demonBook.CirclePushPattern();
					});
					break;
				case 3:
					demonBook.StartFastMove(CurrentTarget.transform.position + targetToArena.normalized * dashAttackDistance, delegate
					{
						demonBook.DashPattern();
					});
					break;
				case 4:
					demonBook.StartFastMove(CurrentTarget.transform.position + targetToArena.normalized * packmanAttackDistance, delegate
					{
						demonBook.PackmanMovePattern();
					});
					break;
				}
				// The command is cleared at once because StartFastMove carries the pattern to its
				// callback.
				actionCommand = -1;
				currentMovementType = EApproachMovementType.None;
			}
		}
	}
}
