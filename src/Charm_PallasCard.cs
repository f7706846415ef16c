/*
 * On the start of each attack animation, this charm may throw a fan of three homing card bullets
 * from the avatar toward the aimed direction. The throw chance in percent is defaultChance plus
 * the level value times Luck (clamped to 0..9999). That sum is then scaled by the weapon's
 * AttackWeightPerSwing. throwIntervalTimer keeps throws from coming closer together than its
 * duration. BuildKeywords applies the same formula for display, showing the current chance when an
 * avatar is given.
 */
using System;
using UnityEngine;

public class Charm_PallasCard : Charm_Basic
{
	[Header("PallasCard")]
	public string damageId = "Charm_PallasCard";

	public GameObject[] bulletBigPrefab;

	public GameObject[] bulletSmallPrefab;

	public float[] throwChanceByLevel = new float[1] { 10f };

	public float defaultChance = 2f;

	public float bulletDamage = 20f;

	public int staggeringLevel = 1;

	public float externalForcePower = 1f;

	/// <summary>
	/// Counts up in OnUpdate until Check passes, and is reset to zero after each throw.
	/// </summary>
	public Timer throwIntervalTimer = new Timer(0.4f, useFactor: false, init: false);

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		float num = 1f;
		if ((bool)avatar && avatar.TryGetComponent<WeaponControllerSimple>(out var component) && (bool)component.currentWeapon)
		{
			num = component.currentWeapon.AttackWeightPerSwing;
		}
		string text;
		if (!showAllLevel)
		{
			text = (throwChanceByLevel.SafeRandomAccess(LevelToIdx(level)) * num).ToString("0.#") + "%";
		}
		else
		{
			string text2 = (throwChanceByLevel.SafeRandomAccess(0) * num).ToString("0.#");
			float num2 = throwChanceByLevel.SafeRandomAccess(maxLevel);
			text = text2 + "→" + (num2 * num).ToString("0.#") + "%";
		}
		if ((bool)avatar && !ignoreAvatarStatus)
		{
			float val = defaultChance * num;
			// Mirrors the chance in OnBeginAttackAnimation. With defaultChance 2, a level value of
			// 10, Luck 3 and weight 1, CURRENT shows 32%.
			float num3 = val + throwChanceByLevel.SafeRandomAccess(LevelToIdx(level)) * (float)Mathf.Clamp(avatar.GetCustomStat(ECustomStat.Luck), 0, 9999) * num;
			return new Loc.KeywordValue[4]
			{
				new Loc.KeywordValue("DEFAULT", val.ToString("0.#")),
				new Loc.KeywordValue("CHANCE", text, GetPositiveColor(virtualLevelOffset)),
				new Loc.KeywordValue("DAMAGE", bulletDamage.ToString()),
				new Loc.KeywordValue("CURRENT", num3.ToString("0.#") + "%")
			};
		}
		return new Loc.KeywordValue[4]
		{
			new Loc.KeywordValue("DEFAULT", defaultChance.ToString()),
			new Loc.KeywordValue("CHANCE", text, GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("DAMAGE", bulletDamage.ToString()),
			new Loc.KeywordValue("CURRENT", "-%")
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (!throwIntervalTimer.Check())
		{
			throwIntervalTimer.AddTimer(Time.deltaTime);
		}
	}

	private void OnBeginAttackAnimation(int idx)
	{
		if (!WeaponController || !WeaponController.currentWeapon || !throwIntervalTimer.Check())
		{
			return;
		}
		// Luck 0 leaves only defaultChance. With weight 0.5, a 32% chance becomes 16%, and a roll
		// above num/100 skips the throw.
		float num = defaultChance + throwChanceByLevel.SafeRandomAccess(CurrentLevelToIdx()) * (float)Mathf.Clamp(NetworkAvatar.GetCustomStat(ECustomStat.Luck), 0, 9999);
		num *= WeaponController.currentWeapon.AttackWeightPerSwing;
		if (UnityEngine.Random.Range(0f, 1f) > num / 100f)
		{
			return;
		}
		int num2 = 3;
		float num3 = 30f;
		// Three shots 30 degrees apart. The half spread is 30 × 2 × 0.5 = 30, so the angles are
		// aim −30, aim and aim +30.
		float num4 = num3 * (float)(num2 - 1) * 0.5f;
		float angle = BratavexUtility.GetAngle(WeaponController.aimedPositionClientside - WeaponController.transform.position);
		for (int i = 0; i < num2; i++)
		{
			Vector3 vector = BratavexUtility.GetVector3FromAngle(angle + (0f - num4 + num3 * (float)i));
			Vector3 vector2 = NetworkAvatar.transform.position + vector * 0.2f;
			Vector3 vector3 = NetworkAvatar.transform.position + vector * 8f;
			// Each card has a 20% chance to be big, and a big card deals double the per-card
			// share. With bulletDamage 20, a small card deals about 6.7 and a big one about 13.3.
			bool flag = UnityEngine.Random.Range(0f, 1f) < 0.2f;
			Bullet bullet = Bullet.Pool.Spawn(flag ? bulletBigPrefab.GetRandom() : bulletSmallPrefab.GetRandom(), NetworkAvatar.transform.position, useGlobalScale: true, EDamageFromType.None, damageId, bulletDamage / (float)num2 * (flag ? 2f : 1f), staggeringLevel, externalForcePower, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), NetworkAvatar.TopdownActor.CenterYPos, vector2, vector3);
			bullet.TurnOnHoming(noChase: true, null, UnityEngine.Random.Range(0.1f, 0.5f));
			Vector3 destPos = NetworkAvatar.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * 3f);
			if (bullet.MoveModule is BulletMoveModule_FireworkHoming bulletMoveModule_FireworkHoming)
			{
				bulletMoveModule_FireworkHoming.TurnOnFakeTarget(destPos);
			}
		}
		// The interval restarts only after a successful throw, so failed rolls leave it ready.
		throwIntervalTimer.Ratio = 0f;
	}
}
