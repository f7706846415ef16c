/*
 * Counts the mana the avatar spends during battle. Each time the total reaches requiredMP, it
 * resets the count, flashes the HUD and applies buffPrefab. The HUD shows the running count as
 * "count/required".
 */
using static Loc;
using UnityEngine;

public class Charm_GainBuffOnMPLoss : Charm_Basic
{
	public int requiredMP = 20;

	public float buffAmplify = 2f;

	[Space(5f)]
	public CharacterBuff buffPrefab;

	/// <summary>
	/// Cleared every frame outside battle and on disconnect, so progress never carries over between
	/// fights.
	/// </summary>
	private int lossMpCounter;

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!NetworkAvatar.IsInBattle)
		{
			lossMpCounter = 0;
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		return new Loc.KeywordValue[4]
		{
			new Loc.KeywordValue("MP", requiredMP.ToString()),
			new Loc.KeywordValue("BUFF", buffAmplify.ToString()),
			new Loc.KeywordValue("TIME", buffPrefab.defaultDuration.ToString()),
			new Loc.KeywordValue("STACK", buffPrefab.MaxStackCount.ToString())
		};
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		lossMpCounter = 0;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnMpUsedServerside += OnMpUsed;
		// Shows the current count as soon as the effect is enabled.
		NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{lossMpCounter}/{requiredMP}");
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnMpUsedServerside -= OnMpUsed;
	}

	private void OnMpUsed(int used)
	{
		if (!NetworkAvatar.IsDead && NetworkAvatar.IsInBattle)
		{
			if (used > 0)
			{
				lossMpCounter += used;
			}
			// Any excess is dropped. Spending 15 and then 12 reaches 27, which resets the count to
			// 0 and loses the extra 7.
			if (lossMpCounter >= requiredMP)
			{
				lossMpCounter = 0;
				NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
				if ((bool)buffPrefab)
				{
					// buffAmplify, 2 by default, is passed as the buff's amplify value.
					NetworkAvatar.ApplyBuff(buffPrefab, buffAmplify, null, ignoreValidation: true);
				}
			}
			NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), $"{lossMpCounter}/{requiredMP}");
		}
	}
}
