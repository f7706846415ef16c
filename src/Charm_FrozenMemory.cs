/*
 * Each time a debuff with the frostbite prefab's ID lands on a target of the avatar, applies the
 * frost touch buff to the avatar. It also sets that buff's maximum stack count from the level
 * table. Enabling, disabling and level changes reset the cap on a buff that is already active, and
 * disabling drops the cap to the first table entry. The debuff listener lasts for the whole
 * connection, so it checks IsEffectEnabled itself.
 */
using static Loc;
using UnityEngine;

public class Charm_FrozenMemory : Charm_Basic
{
	public CharacterDebuff frostbiteDebuffPrefab;

	public CharacterBuff frostTouchBuffPrefab;

	/// <summary>
	/// Maximum frost touch stacks per level index.
	/// </summary>
	public int[] stackByLevel = new int[4] { 5, 10, 15, 20 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = stackByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = stackByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) + "→" + stackByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		// TIME shows the buff's default duration.
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("TIME", frostTouchBuffPrefab.defaultDuration.ToString()),
			new Loc.KeywordValue("STACK", text, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		NetworkAvatar.OnAddedDebuffOnTarget += OnAddedDebuffOnTarget;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		NetworkAvatar.OnAddedDebuffOnTarget -= OnAddedDebuffOnTarget;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		// Only an active buff of the FrostTouch status type has its cap changed. If none is
		// active, nothing happens until the next frostbite.
		if (NetworkAvatar.GetBuffInstanceByPrefab(frostTouchBuffPrefab) is CharacterBuff_StatusInstance_FrostTouch characterBuff_StatusInstance_FrostTouch && characterBuff_StatusInstance_FrostTouch != null)
		{
			characterBuff_StatusInstance_FrostTouch.SetMaxStack(stackByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if (NetworkAvatar.GetBuffInstanceByPrefab(frostTouchBuffPrefab) is CharacterBuff_StatusInstance_FrostTouch characterBuff_StatusInstance_FrostTouch && characterBuff_StatusInstance_FrostTouch != null)
		{
			// Falls back to the first entry, for example 5, instead of removing the buff.
			characterBuff_StatusInstance_FrostTouch.SetMaxStack(stackByLevel[0]);
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if (NetworkAvatar.GetBuffInstanceByPrefab(frostTouchBuffPrefab) is CharacterBuff_StatusInstance_FrostTouch characterBuff_StatusInstance_FrostTouch && characterBuff_StatusInstance_FrostTouch != null)
		{
			// Uses the incoming level directly, so index 3 gives a cap of 20.
			characterBuff_StatusInstance_FrostTouch.SetMaxStack(stackByLevel.SafeRandomAccess(LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp));
		}
	}

	private void OnAddedDebuffOnTarget(CharacterDebuff debuff, string id)
	{
		// Matches by comparing the prefab's ID with the debuff id. The buff is applied with
		// amplify 1 and validation skipped, then the cap is set again on the returned instance.
		if (!NetworkAvatar.IsDead && IsEffectEnabled && !(frostbiteDebuffPrefab == null) && !(frostbiteDebuffPrefab.ID != id) && NetworkAvatar.ApplyBuff(frostTouchBuffPrefab, 1f, null, ignoreValidation: true) is CharacterBuff_StatusInstance_FrostTouch characterBuff_StatusInstance_FrostTouch && characterBuff_StatusInstance_FrostTouch != null)
		{
			characterBuff_StatusInstance_FrostTouch.SetMaxStack(stackByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
		}
	}
}
