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
		float attackWeight = 1f;
		if ((bool)avatar && avatar.TryGetComponent<WeaponControllerSimple>(out var weaponController) && (bool)weaponController.currentWeapon)
		{
			attackWeight = weaponController.currentWeapon.AttackWeightPerSwing;
		}
		string text;
		if (!showAllLevel)
		{
			text = (throwChanceByLevel.SafeRandomAccess(LevelToIdx(level)) * attackWeight).ToString("0.#") + "%";
		}
		else
		{
			string text2 = (throwChanceByLevel.SafeRandomAccess(0) * attackWeight).ToString("0.#");
			float maxLevelChance = throwChanceByLevel.SafeRandomAccess(maxLevel);
			text = text2 + "→" + (maxLevelChance * attackWeight).ToString("0.#") + "%";
		}
		if ((bool)avatar && !ignoreAvatarStatus)
		{
			float weightedDefaultChance = defaultChance * attackWeight;
			// Mirrors the chance in OnBeginAttackAnimation. With defaultChance 2, a level value of
			// 10, Luck 3 and weight 1, CURRENT shows 32%.
			float currentChance = weightedDefaultChance + throwChanceByLevel.SafeRandomAccess(LevelToIdx(level)) * (float)Mathf.Clamp(avatar.GetCustomStat(ECustomStat.Luck), 0, 9999) * attackWeight;
			return new Loc.KeywordValue[4]
			{
				new Loc.KeywordValue("DEFAULT", weightedDefaultChance.ToString("0.#")),
				new Loc.KeywordValue("CHANCE", text, GetPositiveColor(virtualLevelOffset)),
				new Loc.KeywordValue("DAMAGE", bulletDamage.ToString()),
				new Loc.KeywordValue("CURRENT", currentChance.ToString("0.#") + "%")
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
		// above throwChance/100 skips the throw.
		float throwChance = defaultChance + throwChanceByLevel.SafeRandomAccess(CurrentLevelToIdx()) * (float)Mathf.Clamp(NetworkAvatar.GetCustomStat(ECustomStat.Luck), 0, 9999);
		throwChance *= WeaponController.currentWeapon.AttackWeightPerSwing;
		if (UnityEngine.Random.Range(0f, 1f) > throwChance / 100f)
		{
			return;
		}
		int cardCount = 3;
		float spreadAngle = 30f;
		// Three shots 30 degrees apart. The half spread is 30 × 2 × 0.5 = 30, so the angles are
		// aim −30, aim and aim +30.
		float halfSpread = spreadAngle * (float)(cardCount - 1) * 0.5f;
		float angle = BratavexUtility.GetAngle(WeaponController.aimedPositionClientside - WeaponController.transform.position);
		for (int i = 0; i < cardCount; i++)
		{
			Vector3 direction = BratavexUtility.GetVector3FromAngle(angle + (0f - halfSpread + spreadAngle * (float)i));
			Vector3 startPosition = NetworkAvatar.transform.position + direction * 0.2f;
			Vector3 targetPosition = NetworkAvatar.transform.position + direction * 8f;
			// Each card has a 20% chance to be big, and a big card deals double the per-card
			// share. With bulletDamage 20, a small card deals about 6.7 and a big one about 13.3.
			bool isBigCard = UnityEngine.Random.Range(0f, 1f) < 0.2f;
			Bullet bullet = Bullet.Pool.Spawn(isBigCard ? bulletBigPrefab.GetRandom() : bulletSmallPrefab.GetRandom(), NetworkAvatar.transform.position, useGlobalScale: true, EDamageFromType.None, damageId, bulletDamage / (float)cardCount * (isBigCard ? 2f : 1f), staggeringLevel, externalForcePower, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), NetworkAvatar.TopdownActor.CenterYPos, startPosition, targetPosition);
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
