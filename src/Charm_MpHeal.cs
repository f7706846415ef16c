/*
 * Restores a per-level percentage of the owning avatar's mana when cast on the server, then stays
 * unavailable until a cooldown ends. Update runs that cooldown on the server only and sets chance
 * back to true when the timer finishes. Both chance and the restore timestamp are SyncVars, so
 * clients rebuild cooldown progress from network time.
 */
using Febucci.UI;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Charm_MpHeal : Charm_Active
{
	[SyncVar]
	public float estimatedRestoreChanceTime;

	public GameObject healFxPrefab;

	public EventReference healSoundEvent;

	public Timer coolDownTimer = new Timer(30f);

	public int[] mpHealAmountByLevel = new int[2] { 50, 100 };

	[SyncVar]
	public bool chance = true;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = mpHealAmountByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		}
		else
		{
			string text2 = mpHealAmountByLevel.SafeRandomAccess(0).ToString();
			text = text2 + "→" + mpHealAmountByLevel.SafeRandomAccess(maxLevel).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("PERCENT", text, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void Update()
	{
		base.Update();
		if (!base.isServer)
		{
			return;
		}
		if (!chance)
		{
			int mpRegen = 0;
			if ((bool)NetworkAvatar)
			{
				mpRegen = NetworkAvatar.GetCustomStat(ECustomStat.MPRegen);
			}
			// Each point of MPRegen adds the keyword constant as a percent speed-up. If the
			// constant were 5 and MPRegen 4, the timer runs at 120% and a 30 s cooldown ends after
			// 25 s. Negative totals are clamped, so the cooldown never runs slower than normal.
			int cooldownSpeedPercent = KeywordDatabase.GetConstValue("mpHealCooldownBonusBy1Mp") * mpRegen;
			cooldownSpeedPercent = Mathf.Max(0, cooldownSpeedPercent);
			if (coolDownTimer.Update(Time.deltaTime * ((100f + (float)cooldownSpeedPercent) / 100f)))
			{
				chance = true;
			}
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
		if (chance)
		{
			return 0f;
		}
		int mpRegen = 0;
		if ((bool)NetworkAvatar)
		{
			mpRegen = NetworkAvatar.GetCustomStat(ECustomStat.MPRegen);
		}
		int cooldownSpeedPercent = KeywordDatabase.GetConstValue("mpHealCooldownBonusBy1Mp") * mpRegen;
		cooldownSpeedPercent = Mathf.Max(0, cooldownSpeedPercent);
		// Same scaling as the server (30 s at +20 gives 25 s), compared with network time since
		// the heal, assuming today's bonus held throughout.
		float scaledCooldown = coolDownTimer.time * 100f / (100f + (float)cooldownSpeedPercent);
		float elapsed = (float)NetworkTime.time - estimatedRestoreChanceTime;
		return 1f - Mathf.Clamp01(elapsed / scaledCooldown);
	}

	protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
	{
		base.FireCastingServer(aimedPosition, aimedTarget);
		HealMP();
	}

	private void HealMP()
	{
		if (chance && (bool)NetworkAvatar)
		{
			// Clearing chance first makes repeat casts do nothing and starts the server countdown.
			chance = false;
			estimatedRestoreChanceTime = (float)NetworkTime.time;
			NetworkAvatar.HealMpPercent(mpHealAmountByLevel.SafeRandomAccess(CurrentLevelToIdx()));
			RpcHealMPFx();
		}
	}

	[ClientRpc]
	public void RpcHealMPFx()
	{
		if (!NetworkAvatar)
		{
			return;
		}
		if (!healSoundEvent.IsNull)
		{
			RuntimeManager.PlayOneShot(healSoundEvent, NetworkAvatar.transform.position);
		}
		if ((bool)healFxPrefab)
		{
			SpriteFx.Pool.Spawn(healFxPrefab, NetworkAvatar.transform.position + Vector3.down * 0.0001f);
		}
	}
}
