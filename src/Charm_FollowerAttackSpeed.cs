/*
 * Raises the attack speed of every follower of the owning avatar while the charm's effect is
 * enabled. Enabling applies the bonus to current followers and subscribes to the follower added
 * and removed events. Disabling takes back every recorded bonus and unsubscribes. Each application
 * is stored in attackSpeedAdded so that removal subtracts exactly what was added. A level change
 * clears everything and reapplies the bonus at the new level's value.
 */
using System.Collections.Generic;
using static Loc;
using UnityEngine;

public class Charm_FollowerAttackSpeed : Charm_StatusInstance
{
	/// <summary>
	/// Pairs a unit with the amount it was given, so the later subtraction matches even after the
	/// level has changed.
	/// </summary>
	private class ApplyHistory
	{
		public UnitAvatar Unit { get; }

		public int AttackSpeedPercent { get; }

		public ApplyHistory(UnitAvatar unit, int attackSpeedPercent)
		{
			Unit = unit;
			AttackSpeedPercent = attackSpeedPercent;
		}
	}

	/// <summary>
	/// Percent per level index, read with the Clamp access type.
	/// </summary>
	public int[] attackSpeedPercentByLevel = new int[5] { 20, 40, 60, 80, 100 };

	public GameObject fxPrefab;

	private List<ApplyHistory> attackSpeedAdded = new List<ApplyHistory>();

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		// A single level prints signed, so 20 becomes "+20". The range form gives "+20→100", and
		// "%" is appended to either.
		if (!showAllLevel)
		{
			text = attackSpeedPercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#");
		}
		else
		{
			text = attackSpeedPercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#") + "→" + attackSpeedPercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#");
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("ATTACK_SPEED", text + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		UnitAvatar[] followers = NetworkAvatar.Followers;
		foreach (UnitAvatar unit in followers)
		{
			AddUnit(unit);
		}
		NetworkAvatar.OnFollowerAddedServerside += OnFollowerAdded;
		NetworkAvatar.OnFollowerRemovedServerside += OnFollowerRemoved;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		Clear();
		NetworkAvatar.OnFollowerAddedServerside -= OnFollowerAdded;
		NetworkAvatar.OnFollowerRemovedServerside -= OnFollowerRemoved;
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// Subtracts the old level's recorded amounts before re-adding, so bonuses from different
		// levels do not stack.
		Clear();
		UnitAvatar[] followers = NetworkAvatar.Followers;
		foreach (UnitAvatar unit in followers)
		{
			AddUnit(unit);
		}
	}

	private void OnFollowerAdded(UnitAvatar follower)
	{
		AddUnit(follower);
	}

	private void OnFollowerRemoved(UnitAvatar follower)
	{
		RemoveUnit(follower);
	}

	private void AddUnit(UnitAvatar unit)
	{
		// A unit that already holds a bonus from this charm is skipped, so the stat is never added
		// twice to the same unit.
		foreach (ApplyHistory item in attackSpeedAdded)
		{
			if (item.Unit == unit)
			{
				return;
			}
		}
		// The effect plays on every fresh application, including the reapply after a level change.
		SpriteFx.Pool.Spawn(fxPrefab, unit.transform.position, null).SetBodyYPos(unit.TopdownActor.CenterYPos);
		int num = attackSpeedPercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
		unit.AddCustomStat(ECustomStat.AttackSpeed, num);
		attackSpeedAdded.Add(new ApplyHistory(unit, num));
	}

	private void RemoveUnit(UnitAvatar unit)
	{
		ApplyHistory applyHistory = null;
		foreach (ApplyHistory item in attackSpeedAdded)
		{
			if (item.Unit == unit)
			{
				applyHistory = item;
				break;
			}
		}
		if (applyHistory != null)
		{
			// A unit with no record is ignored. Otherwise the exact recorded amount is taken back.
			unit.AddCustomStat(ECustomStat.AttackSpeed, -applyHistory.AttackSpeedPercent);
			attackSpeedAdded.Remove(applyHistory);
		}
	}

	/// <summary>
	/// Removes this charm's bonus from every recorded unit and forgets those units. The event
	/// unsubscription happens separately in OnDisabledEffect.
	/// </summary>
	public void Clear()
	{
		foreach (ApplyHistory item in attackSpeedAdded)
		{
			item.Unit.AddCustomStat(ECustomStat.AttackSpeed, -item.AttackSpeedPercent);
		}
		attackSpeedAdded.Clear();
	}
}
