/*
 * Raises the avatar's movement speed multiplier by a level-scaled amount while it is out of battle
 * and removes that amount on entering battle. OnUpdate polls IsInBattle, and the
 * peacefullMoveSpeedEnabled flag makes each transition apply once. Disabling the charm or changing
 * its level while the bonus is active removes or swaps the exact amount that was added.
 */
using UnityEngine;

public class Charm_IncreasePeacefulMoveSpeed : Charm_Basic
{
	public float[] moveSpeedByLevel = new float[2] { 0.1f, 0.3f };

	private bool peacefullMoveSpeedEnabled;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			// Fractions are shown as percents, so 0.1 becomes "+10" and 0.3 becomes "+30".
			arg = (moveSpeedByLevel.SafeRandomAccess(LevelToIdx(level)) * 100f).ToString("+0.#;-#.#");
		}
		else
		{
			arg = (moveSpeedByLevel.SafeRandomAccess(0) * 100f).ToString("+0.#;-#.#") + "→" + (moveSpeedByLevel.SafeRandomAccess(maxLevel) * 100f);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("MOVE_SPEED", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!NetworkAvatar.IsInBattle && !peacefullMoveSpeedEnabled)
		{
			peacefullMoveSpeedEnabled = true;
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[CurrentLevelToIdx()];
		}
		if (NetworkAvatar.IsInBattle && peacefullMoveSpeedEnabled)
		{
			peacefullMoveSpeedEnabled = false;
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if (peacefullMoveSpeedEnabled)
		{
			peacefullMoveSpeedEnabled = false;
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if (peacefullMoveSpeedEnabled)
		{
			// The old level's amount is removed before the new one is added, so 0.1 then 0.3 nets
			// +0.2 and leaves other contributions to the multiplier untouched.
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[LevelToIdx(oldLevel)];
			NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[LevelToIdx(newLevel)];
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
