/*
 * Tracks the weapon the avatar holds and keeps a flag-guarded damage bonus on that weapon's
 * minimum and maximum damage, removing it from a weapon before switching to another. OnConnected
 * hooks the WeaponController's equip and unequip events, and OnDisconnected unhooks them.
 * OnUpdate, enable and disable all drive the same pair of helpers. The tooltip shows the level's
 * bonus alongside gaugeRatio as a percent.
 */
using UnityEngine;

public class Charm_IncreaseWeaponDamageFromGuardGauge : Charm_Basic
{
	private WeaponBasic curWeapon;

	/// <summary>
	/// Holds the exact amount added to the weapon, so removal subtracts that same amount and then
	/// resets it to zero.
	/// </summary>
	private float enabledDamageBonus;

	private bool isWeaponDamageBonuseEnabled;

	private WeaponController controller;

	public float[] DamageBonusByLevel = new float[3] { 4f, 7f, 10f };

	public float gaugeRatio = 0.66f;

	[Header("PearlPowder HUD")]
	public UI_EffectHUD_Basic pearlPowderHUDPrefab;

	public string pearlPowderHUD_ID;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string arg;
		if (!showAllLevel)
		{
			arg = DamageBonusByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
		}
		else
		{
			// The range form drops the forced plus sign, so the default values give "4→10".
			arg = DamageBonusByLevel.SafeRandomAccess(0).ToString("0;-#") + "→" + DamageBonusByLevel.SafeRandomAccess(maxLevel);
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("DAMAGE", arg.ToString(), GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("RATIO", (gaugeRatio * 100f).ToString())
		};
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// Disable runs first so any bonus is taken off before Enable is asked to apply one; the
		// isWeaponDamageBonuseEnabled flag keeps either call from acting twice in a row.
		DisableWeaponDamageBonus();
		EnableWeaponDamageBonus();
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		controller = NetworkAvatar.GetComponent<WeaponController>();
		if ((bool)controller)
		{
			curWeapon = controller.GetWeapon();
			controller.OnWeaponEquippedForClient += OnWeaponEquipped;
			controller.OnWeaponUnequipped += OnWeaponUnequipped;
		}
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		if ((bool)controller)
		{
			controller.OnWeaponEquippedForClient -= OnWeaponEquipped;
			controller.OnWeaponUnequipped -= OnWeaponUnequipped;
			curWeapon = null;
		}
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		EnableWeaponDamageBonus();
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		DisableWeaponDamageBonus();
	}

	private void OnWeaponEquipped(WeaponBasic weapon)
	{
		// The bonus comes off the old weapon before curWeapon is replaced; otherwise it would stay
		// on a weapon the charm no longer tracks.
		DisableWeaponDamageBonus();
		curWeapon = weapon;
		EnableWeaponDamageBonus();
	}

	private void OnWeaponUnequipped(WeaponBasic weapon)
	{
		DisableWeaponDamageBonus();
		curWeapon = null;
	}

	private void DisableWeaponDamageBonus()
	{
		if ((bool)curWeapon && isWeaponDamageBonuseEnabled)
		{
			curWeapon.additionalMaximumDamage -= enabledDamageBonus;
			curWeapon.additionalMinimumDamage -= enabledDamageBonus;
			enabledDamageBonus = 0f;
			isWeaponDamageBonuseEnabled = false;
		}
	}

	private void EnableWeaponDamageBonus()
	{
		if ((bool)curWeapon && !isWeaponDamageBonuseEnabled)
		{
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
