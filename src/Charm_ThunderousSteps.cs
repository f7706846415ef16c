/*
 * Gives an active cast that sends rows of strikes out from the owner toward the aimed point,
 * putting a debuff on each hostile unit a strike touches. The server gates casts with `chance` and
 * `coolDownTimer`, and syncs a restore time for client cooldown display. Each cast runs
 * `CreateAttack` as a coroutine that lays out the rows over time. A list shared by the whole cast
 * makes sure each unit is debuffed at most once per cast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Febucci.UI.Core;
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class Charm_ThunderousSteps : Charm_Active
{
	/// <summary>
	/// These level values, the duration and the radius appear only in the tooltip keywords.
	/// </summary>
	public int[] speedByLevel = new int[3]
	{
		10,
		20,
		30
	};

	public Timer coolDownTimer = new Timer(30f);

	public int flagTime = 15;

	public int effectRadius = 3;

	private bool chance = true;

	[SyncVar]
	public float estimatedRestoreChanceTime;
	public GameObject attackFxPrefab;

	[Header("Attack FX")]
	public int attackStepCount = 5;

	public CharacterDebuff debuffPrefab;

	/// <summary>
	/// Reusable buffer for `OverlapCircleNonAlloc`. Its size of 4 caps how many colliders a single
	/// strike can hit.
	/// </summary>
	private Collider2D[] cachedHits = new Collider2D[4];

	/// <summary>
	/// Units already debuffed during the current cast. It is cleared at the start of each cast,
	/// before the coroutine runs.
	/// </summary>
	private List<UnitAvatar> sharedDebuffTargets = new List<UnitAvatar>();

	private WaitForSeconds wfsStep = new WaitForSeconds(0.05f);

	private WaitForSeconds wfsRow = new WaitForSeconds(0.02f);

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = speedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			value = speedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + speedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[4]
		{
			new Loc.KeywordValue("TIME", flagTime.ToString()),
			new Loc.KeywordValue("COOLTIME", coolDownTimer.time.ToString("F1")),
			new Loc.KeywordValue("RADIUS", effectRadius.ToString()),
			new Loc.KeywordValue("SPEED", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void Update()
	{
		base.Update();
		// Server only: when the cooldown timer fires, a cast becomes available again.
		if (base.isServer && !chance && coolDownTimer.Update(Time.deltaTime))
		{
			chance = true;
		}
	}

	public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
	{
		changeByLevel = false;
		return coolDownTimer.time;
	}

	public override float GetCooldownRatio()
	{
		if (base.isServer)
		{
			if (!chance)
			{
				return 1f - coolDownTimer.Ratio;
			}
			return 0f;
		}
		// Client cooldown ratio is the time left to the synced restore moment over the full
		// cooldown, clamped to 0–1.
		return Mathf.Clamp01((float)(estimatedRestoreChanceTime - NetworkTime.time) / coolDownTimer.time);
	}

	protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
	{
		base.FireCastingServer(aimedPosition, aimedTarget);
		if (chance)
		{
			sharedDebuffTargets.Clear();
			if ((bool)NetworkAvatar)
			{
				// The start position is captured now, so the strike pattern does not follow the
				// owner if it moves during the coroutine.
				StartCoroutine(CreateAttack(NetworkAvatar.transform.position, aimedPosition));
			}
			chance = false;
			// The cooldown starts even when there is no avatar and no attack runs.
			estimatedRestoreChanceTime = (float)(NetworkTime.time + (double)coolDownTimer.time);
		}
	}

	private IEnumerator CreateAttack(Vector3 position, Vector3 aimedPosition)
	{
		for (int i = 0; i < attackStepCount; i++)
		{
			// Row 0 is skipped and does not yield, so rows 1 to `attackStepCount`-1 fire at 0.05 s
			// intervals. With the default of 5 that means 2+3+4+5 = 14 strikes.
			if (i != 0)
			{
				float attackDistance = 1.2f;
				float perpendicularOffset = 0.85f;
				Vector3 direction = (aimedPosition - position).normalized;
				// If the aim equals the start, the direction has no length; falling back to up
				// keeps the rows from collapsing onto the start point.
				if (direction == Vector3.zero)
				{
					direction = Vector3.up;
				}
				// The direction turned 90° clockwise in the XY plane, used to spread strikes
				// sideways within a row.
				Vector3 perpendicular = new Vector3(direction.y, 0f - direction.x, 0f);
				float forwardOffset = (float)i * attackDistance;
				int attacksThisRow = i + 1;
				for (int j = 0; j < attacksThisRow; j++)
				{
					// Centers the row on the aim line. For row 2 (3 strikes), the offsets are
					// -0.85, 0 and 0.85, at a forward distance of 2.4.
					float forward = (float)(-(attacksThisRow - 1)) * perpendicularOffset / 2f + (float)j * perpendicularOffset;
					Vector3 offset = perpendicular * forward + direction * forwardOffset;
					// Adds up to 0.5 units of random jitter to each strike position.
					Vector3 strikePoint = position + offset + (Vector3)UnityEngine.Random.insideUnitCircle * 0.5f;
					SpriteFx.Pool.Spawn(attackFxPrefab, strikePoint);
					int hitCount = Physics2D.OverlapCircleNonAlloc((Vector2)strikePoint, 0.5f, cachedHits, CombatManager.Topdown1FLayerMask);
					for (int k = 0; k < hitCount; k++)
					{
						Hitbox hitbox = cachedHits[k].transform.GetComponent<Hitbox>();
						if ((bool)hitbox)
						{
							// The target must be alive, not invulnerable, targetable, not already
							// hit during this cast, and hostile to the owner's faction.
							if (hitbox.GetCombatBehaviour(0) is UnitAvatar unitAvatar && (bool)unitAvatar && !unitAvatar.IsDead && !unitAvatar.IsInvulnerable && unitAvatar.canBeTarget.IsTrue() && !sharedDebuffTargets.Contains(unitAvatar) && CombatManager.ContainsAttackableFaction(unitAvatar.GetHostileFactionLayers(EDamageFromType.None), NetworkAvatar.faction))
							{
								Debug.Log("ApplyDebuff: " + unitAvatar.name);
								unitAvatar.ApplyDebuff(debuffPrefab, NetworkAvatar);
								sharedDebuffTargets.Add(unitAvatar);
							}
						}
					}
				}
				yield return wfsStep;
			}
		}
	}
}
