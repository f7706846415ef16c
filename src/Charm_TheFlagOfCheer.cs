/*
 * Gives the holder an active cast that plants a flag at the aimed point, which speeds up nearby
 * allies. Only the server decides whether a cast may fire: the `chance` flag is cleared on each
 * flag spawn, and `Update` sets it again once `coolDownTimer` runs out. Clients cannot see the
 * timer, so the server also writes the restore moment into a synced field, and clients work out
 * their cooldown display from it.
 */
using System;
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class Charm_TheFlagOfCheer : Charm_Active
{
	/// <summary>
	/// Speed bonus for each level index; the value picked at spawn time is passed to the flag and
	/// stays fixed for that flag's life.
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

	/// <summary>
	/// Server-side gate: true while a cast may plant a flag. It is false from a spawn until the
	/// cooldown timer fires.
	/// </summary>
	private bool chance = true;

	[SyncVar]
	public float estimatedRestoreChanceTime;

	[Header("Flag")]
	public GameObject flagPrefab;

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
		// Only the server ticks the cooldown, because only the server reads or writes `chance`.
		if (!base.isServer)
		{
			return;
		}
		if (!chance)
		{
			if (coolDownTimer.Update(Time.deltaTime))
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
		// Client path: remaining time over full cooldown. For example, with 12 s left of 30 s this
		// gives 0.4. Once the restore time has passed the result is negative and clamps to 0.
		return Mathf.Clamp01((float)(estimatedRestoreChanceTime - NetworkTime.time) / coolDownTimer.time);
	}

	protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
	{
		base.FireCastingServer(aimedPosition, aimedTarget);
		SpawnFlag(aimedPosition);
	}

	private void SpawnFlag(Vector3 pos)
	{
		if (chance)
		{
			chance = false;
			// Set together with `chance` so that clients see the cooldown start at the same cast.
			estimatedRestoreChanceTime = (float)(NetworkTime.time + (double)coolDownTimer.time);
			// Parented to the avatar's parent rather than to the avatar, so the flag stays where
			// it was planted instead of following its owner.
			GameObject flagObject = UnityEngine.Object.Instantiate(flagPrefab, pos, Quaternion.identity, NetworkAvatar.transform.parent);
			NetworkServer.Spawn(flagObject);
			if (flagObject.TryGetComponent<FlagOfCheer>(out var component))
			{
				// Initialized after `NetworkServer.Spawn`, using the owner, duration, radius and
				// the speed for the current level.
				component.Initialize(NetworkAvatar, flagTime, effectRadius, speedByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
			}
		}
	}
}
