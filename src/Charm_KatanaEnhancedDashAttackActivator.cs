/*
 * Charges a timer while a katana is the active weapon, then arms the katana's enhanced dash attack
 * and raises the next dash projectile's damage by a level-scaled percent. OnUpdate drives the
 * charge and the charm HUD fill. OnDashAttackCreated consumes the armed state and restarts
 * charging. ActivateWeapon tears down all state tied to the previous katana before capturing a new
 * one. attachCallback keeps the dash callback from being subscribed twice by OnWeaponActivated and
 * OnEnabledEffect.
 */
using UnityEngine;

public class Charm_KatanaEnhancedDashAttackActivator : Charm_Basic
{
	public float[] damagePercentByLevel = new float[4] { 30f, 60f, 90f, 120f };

	public WeaponSimple_Katana katana;

	public Timer enhancedAttackTimer = new Timer(2f);

	private Timer elementalUpdateTimer = new Timer(0.3f);

	private bool isEnhancedAttackActive;

	private bool attachCallback;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			arg = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
		}
		else
		{
			arg = damagePercentByLevel.SafeRandomAccess(0).ToString("#.#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("TIME", enhancedAttackTimer.time.ToString("#.#")),
			new Loc.KeywordValue("DAMAGE", arg, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void ActivateWeapon(WeaponSimple weapon)
	{
		// The earlier katana is reset and unsubscribed before the swap, so its callback cannot
		// fire into the new katana's state.
		if ((bool)katana)
		{
			katana.DeactivateEnhancedDashAttack();
			isEnhancedAttackActive = false;
			enhancedAttackTimer.Ratio = 0f;
			katana.onDashAttackCreated -= OnDashAttackCreated;
			katana = null;
			attachCallback = false;
		}
		if (weapon is WeaponSimple_Katana weaponSimple_Katana)
		{
			katana = weaponSimple_Katana;
		}
		base.ActivateWeapon(weapon);
	}

	protected override void OnWeaponActivated(WeaponSimple weapon)
	{
		base.OnWeaponActivated(weapon);
		if ((bool)katana && !attachCallback)
		{
			attachCallback = true;
			katana.onDashAttackCreated += OnDashAttackCreated;
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!katana)
		{
			return;
		}
		if (!isEnhancedAttackActive)
		{
			if (enhancedAttackTimer.Update(Time.deltaTime))
			{
				isEnhancedAttackActive = true;
				katana.ActivateEnhancedDashAttack();
				NetworkAvatar.SetEffectHUDFlash(GetCharmHUDID());
				NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 0f);
			}
			else
			{
				// The fill runs from 1 down to 0 as the timer charges, so a half-charged timer
				// shows 0.5.
				NetworkAvatar.SetEffectHUDFillAmount(GetCharmHUDID(), 1f - enhancedAttackTimer.Ratio);
			}
		}
		else if (elementalUpdateTimer.Update(Time.deltaTime))
		{
			// While armed, the enhanced dash is activated again every elementalUpdateTimer period.
			katana.ActivateEnhancedDashAttack();
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)katana && !attachCallback)
		{
			attachCallback = true;
			katana.onDashAttackCreated += OnDashAttackCreated;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)katana)
		{
			attachCallback = false;
			katana.onDashAttackCreated -= OnDashAttackCreated;
			katana.DeactivateEnhancedDashAttack();
		}
		isEnhancedAttackActive = false;
		enhancedAttackTimer.Ratio = 0f;
	}

	private void OnDashAttackCreated(int idx, ProjectileBase projectile)
	{
		if ((bool)katana && isEnhancedAttackActive)
		{
			// Level index 0 adds 30 to the projectile's additionalDamagePercent, and index 3 adds
			// 120.
			projectile.additionalDamagePercent += damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx());
			katana.DeactivateEnhancedDashAttack();
			isEnhancedAttackActive = false;
			// Resetting the ratio makes the full charge run again before the next enhanced dash.
			enhancedAttackTimer.Ratio = 0f;
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
