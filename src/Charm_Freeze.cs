/*
 * Gives a chance to add an extra stack when this avatar's frostbite debuff lands on a living
 * target. It listens to the avatar's debuff-added event only while the effect is enabled, and
 * rolls against the percent for the current level.
 */
using System.Collections.Generic;
using static Loc;
using UnityEngine;

public class Charm_Freeze : Charm_StatusInstance
{
	public int[] freezePercents = new int[5] { 10, 22, 35, 50, 70 };

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = freezePercents.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		else
		{
			text = freezePercents.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + freezePercents.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("PERCENT", text + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnAddedDebuffOnTarget += HandleAddedDebuffOnTarget;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnAddedDebuffOnTarget -= HandleAddedDebuffOnTarget;
	}

	private void HandleAddedDebuffOnTarget(CharacterDebuff debuff, string id)
	{
		if (!NetworkAvatar.IsDead && IsEffectEnabled)
		{
			// Debuffs with another id, from another attacker, or on a dead or missing target are
			// ignored.
			if (id == "FROSTBITE" && (bool)debuff && (bool)debuff.NetworkTarget && !debuff.NetworkTarget.IsDead && (bool)debuff.NetworkAttacker && debuff.NetworkAttacker == NetworkAvatar)
			{
				// A timer ratio of 1 or more means this frostbite has run out, so no stack is
				// added to it.
				if (debuff.BuffTimerRatio < 1f)
				{
					// Unity's float Random.Range spans 0 to 100. With 35 at the current index,
					// rolls below 35 add a stack, about 35% of the time.
					if (Random.Range(0f, 100f) < freezePercents.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
					{
						Debug.Log("Add Stack");
						debuff.AddStack();
					}
				}
				else
				{
					Debug.Log("This is Ended Frostbite. ignore buff.");
				}
			}
		}
	}
}
