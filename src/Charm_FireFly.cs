/*
 * Grants the avatar extra lightning damage once fireFlyReturnTimer completes while the bonus is
 * off, and takes it away as soon as the avatar is damaged on the server. The onApplied sync var
 * records whether the bonus is on. Each add is matched by a removal on damage or disable, and a
 * level change swaps the old amount for the new one while it is applied, so the stat stays
 * balanced. On clients, Update_Client shows a firefly that follows the avatar while the flag is
 * set and hides it otherwise.
 */
using Mirror;
using UnityEngine;

public class Charm_FireFly : Charm_Basic
{
	public int[] lightningDamageByLevel = new int[3] { 2, 4, 7 };

	public Timer fireFlyReturnTimer = new Timer(6f);

	[Header("FireFly")]
	public FireFly_CharmObj fireFlyPrefab;

	private FireFly_CharmObj fireFly;

	/// <summary>
	/// Written directly in this class; Update_Client reads it to decide whether the firefly object
	/// is shown.
	/// </summary>
	[SyncVar]
	public bool onApplied;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string text;
		if (!showAllLevel)
		{
			text = ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			text = ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, 0).ToString("+0;-#") + "→" + ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, maxLevel).ToString("+0;-#");
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("DAMAGE", text.ToString(), GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("TIME", fireFlyReturnTimer.time.ToString("#.#"))
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!onApplied && fireFlyReturnTimer.Update(Time.deltaTime))
		{
			onApplied = true;
			NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, CurrentLevelToIdx()));
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
		if (onApplied)
		{
			// Created once for each time the bonus is applied and pointed at the avatar; when the
			// bonus ends, Hide is called and the reference is dropped.
			if (fireFly == null)
			{
				fireFly = Object.Instantiate(fireFlyPrefab, NetworkAvatar.transform.position, Quaternion.identity);
				fireFly.SetTarget(NetworkAvatar);
			}
		}
		else if (fireFly != null)
		{
			fireFly.Hide();
			fireFly = null;
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		fireFlyReturnTimer.Ratio = 1f;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnDamagedServerside += Avatar_OnDamagedServerside;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnDamagedServerside -= Avatar_OnDamagedServerside;
		if (onApplied)
		{
			onApplied = false;
			// Subtracts the amount for the current level, which matches what is applied because
			// OnUpdatedLevel swaps old for new while onApplied is set.
			NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, -ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, CurrentLevelToIdx()));
		}
	}

	private void Avatar_OnDamagedServerside(DamageInstance obj)
	{
		if (onApplied)
		{
			onApplied = false;
			NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, -ArrayExtensions.SafeRandomAccess(lightningDamageByLevel, CurrentLevelToIdx()));
		}
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		if (onApplied)
		{
			int index = LevelToIdx(oldLevel);
			// For example, going from level index 0 to 1 applies −2 then +4, a net change of +2.
			NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, -lightningDamageByLevel[index]);
			int index2 = LevelToIdx(newLevel);
			NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, lightningDamageByLevel[index2]);
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
