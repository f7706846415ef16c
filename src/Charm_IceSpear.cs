/*
 * Fires horizontal spears whenever its ChargingCharm fires. Each spear spawns ten units to one
 * random side of the avatar at the nearest target's height and flies ten units back across. While
 * the owner is alive, in battle and not in peace mode, OnUpdate activates the charge as soon as it
 * is available, so firing is automatic. Enabling the effect subscribes FireSpear to OnFire and
 * disabling removes it, and the FROSTRELICFLAME stat switches the prefab and damage type from ice
 * to fire.
 */
using System.Collections;
using UnityEngine;
using Mirror;

public class Charm_IceSpear : Charm_Basic
{
	[Header("Damage")]
	public string damageId = "Charm_IceSpear";
	public float defaultDamage = 10f;	
	public float[] damagePercentByLevel = new float[] { 50f, 90f, 140f, 200f, 280f };
	/// <summary>
	/// Spears per volley, indexed by level; e.g. index 6 fires two.
	/// </summary>
	public int[] fireCountByLevel = new int[] { 1, 1, 1, 1, 1, 1, 2, 2, 2 };

	public GameObject bulletPrefab;
	public GameObject bulletPrefab_Flame;
	public ChargingCharm chargingCharm;

	/// <summary>
	/// Static, so every instance shares this 25-slot hit buffer; hits beyond 25 are ignored.
	/// </summary>
	static RaycastHit2D[] cachedSearchHits = new RaycastHit2D[25];

	/// <summary>
	/// Builds tooltip values; with more than one spear per volley the damage reads like 55x2. When
	/// there is no avatar status to use, it shows ice tags, the default charge timer and bare
	/// defaultDamage.
	/// </summary>
	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string damageLabel;
		if (showAllLevel == false)		
			damageLabel = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
		else
			damageLabel = damagePercentByLevel.SafeRandomAccess(0).ToString("#.#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();

		string countLabel;
		if (showAllLevel == false)		
			countLabel = fireCountByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
		else
			countLabel = fireCountByLevel.SafeRandomAccess(0).ToString() + "→" + fireCountByLevel.SafeRandomAccess(maxLevel).ToString();

		if (avatar && !ignoreAvatarStatus)
		{
			var isFlame = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
			var damage = defaultDamage + avatar.GetCustomStat(isFlame ? ECustomStat.FireDamagePower : ECustomStat.SpellDamagePower) * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
			int cnt = fireCountByLevel.SafeRandomAccess(LevelToIdx(level));
			string damageStr = damage.ToString("#");
			if(cnt > 1)
			{
				damageStr += "x" + cnt.ToString();
			}

			return new Loc.KeywordValue[] {
						new Loc.KeywordValue("ELEMENTAL", isFlame ? "<tag=Elemental_Fire>" : "<tag=Elemental_Ice>"),
						new Loc.KeywordValue("ELEMENTALDAMAGE", isFlame ? "<tag=FireDamage>" : "<tag=IceDamage>"),
						new Loc.KeywordValue("TIME", chargingCharm.GetChargeTimer().ToString("0.#")),
						new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
						new Loc.KeywordValue("ICE_DMG", damageLabel, GetPositiveColor(virtualLevelOffset)),
						new Loc.KeywordValue("COUNT", countLabel, GetPositiveColor(virtualLevelOffset)),
						new Loc.KeywordValue("DAMAGE", damageStr, GetPositiveColor(virtualLevelOffset))
				};
		}
		else
		{
			return new Loc.KeywordValue[] {
						new Loc.KeywordValue("ELEMENTAL", "<tag=Elemental_Ice>"),
						new Loc.KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
						new Loc.KeywordValue("TIME", chargingCharm.defaultChargeTimer.ToString("0.#")),
						new Loc.KeywordValue("DEF_DMG", defaultDamage.ToString("#.#")),
						new Loc.KeywordValue("ICE_DMG", damageLabel, GetPositiveColor(virtualLevelOffset)),
						new Loc.KeywordValue("COUNT", countLabel, GetPositiveColor(virtualLevelOffset)),
						new Loc.KeywordValue("DAMAGE", defaultDamage.ToString("#"), GetPositiveColor(virtualLevelOffset))
				};
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);

		chargingCharm.SetAvatar(NetworkAvatar);
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();

		chargingCharm.EnableEffect();
		chargingCharm.OnFire += FireSpear;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();

		chargingCharm.DisableEffect();
		chargingCharm.OnFire -= FireSpear;
	}

	public override void OnCharmEffectRefreshed()
	{
		base.OnCharmEffectRefreshed();
		if(isServer)
		{
			chargingCharm.UpdateChargeTime();
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// No automatic activation while the owner is dead or the game is in peace mode.
		if (NetworkAvatar.IsDead)
			return;
		if (CombatManager.Instance.PeaceMode)
			return;

		if (NetworkAvatar.IsInBattle && chargingCharm.isAvailable)
		{
			chargingCharm.ActivateChargingCharm(1);
		}
	}

	/// <summary>
	/// Overlap query of an 18 by 18 box around the avatar, using the same filters as the hammer
	/// plus canBeTarget, and returning the closest remaining unit or null.
	/// </summary>
	UnitAvatar SearchTarget()
	{
		Vector2 range = new Vector2(18, 18);
		int numberOfHits = Physics2D.BoxCastNonAlloc(NetworkAvatar.transform.position, range, 0f,
			Vector2.zero, cachedSearchHits, 0f, CombatManager.Topdown1FLayerMask);

		UnitAvatar closestTarget = null;
		for (int i = 0; i < numberOfHits; i++)
		{
			Hitbox hitbox = cachedSearchHits[i].transform.GetComponent<Hitbox>();

			if (hitbox == null)
				continue;

			CombatBehaviour combatBehaviour = hitbox.GetCombatBehaviour(0);

			if (combatBehaviour == false)
				continue;

			var ally = combatBehaviour as UnitAvatar;
			if (ally == false || ally.IsDead || ally == NetworkAvatar || ally.canBeTarget.IsFalse() || CombatManager.ContainsAttackableFaction(ally.GetHostileFactionLayers(), NetworkAvatar.faction) == false)
				continue;

			if (closestTarget == false)
			{
				closestTarget = ally;
				continue;
			}

			float distance = Vector3.Distance(closestTarget.transform.position, NetworkAvatar.transform.position);
			if (Vector3.Distance(ally.transform.position, NetworkAvatar.transform.position) < distance)
				closestTarget = ally;
		}
		return closestTarget;
	}

	void FireSpear(int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{
		// The charm's fireCount sets the number of volleys, and the level sets the spears in each.
		int spearCount = fireCountByLevel.SafeRandomAccess(CurrentLevelToIdx());
		StartCoroutine(FireSpearCoroutine(spearCount, fireCount, damageMultiplier, mpBonus, mpDamage_MaxMP));
	}

	/// <summary>
	/// Spears in a volley are 0.25 s apart and each volley ends with another 0.25 s, so one volley
	/// of two spears takes 0.75 s in all. The nearest target is searched again for each spear.
	/// </summary>
	IEnumerator FireSpearCoroutine(int numberOfSpears, int fireCount, float damageMultiplier, float mpBonus, float mpDamage_MaxMP)
	{		
		bool isFameRelic = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
		for (int i = 0; i < fireCount; i++)
		{
			for (int spear = 0; spear < numberOfSpears; spear++)
			{
				var targetAvatar = SearchTarget();
				float damage = defaultDamage + NetworkAvatar.GetCustomStat(isFameRelic ? ECustomStat.FireDamagePower : ECustomStat.SpellDamagePower) * (damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f);
				
				damage += (damage * NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE") / 100);
				damage += mpDamage_MaxMP;

				// VOLUSPAUPGRADE is a percent bonus applied after the flat additions; a value of
				// 25 multiplies damage by 1.25.
				int volusPaUpgrade = NetworkAvatar.GetCustomStatUnsafe("VOLUSPAUPGRADE");
				if(volusPaUpgrade > 0)
				{
					damage *= (100 + volusPaUpgrade) / 100f;
                }

				damage *= damageMultiplier;
				damage *= mpBonus;

				// The float overload returns a value in [-1, 1], and Mathf.Sign returns 1 for
				// zero, so sign is always plus or minus one.
				float sign = Mathf.Sign(Random.Range(-1, 1f));
				float posX = NetworkAvatar.transform.position.x + 10f * sign;
				// Without a target, the height is offset by the integer overload of Random.Range,
				// which gives -5 to 4.
				float posY = targetAvatar ? targetAvatar.transform.position.y : NetworkAvatar.transform.position.y + Random.Range(-5, 5);

				Vector2 startPosition = new Vector2(posX, posY);

				var bulletPrefabUsing = isFameRelic ? bulletPrefab_Flame : bulletPrefab;
				// The end point is ten units toward the other side, which brings the spear back to
				// the avatar's x.
				var bullet = Bullet.Pool.Spawn(
					bulletPrefabUsing,
					startPosition,
					true,
					EDamageFromType.None,
					damageId,
					damage,
					25,
					2,
					NetworkAvatar,
					NetworkAvatar.GetHostileFactionLayers(),
					0.5f,
					startPosition,
					startPosition + new Vector2(-sign * 10f, 0),
					null,
					null,
					0f,
					isFameRelic ? EDamageElementalType.Fire : EDamageElementalType.Ice,
					true
				);
				bullet.swingId = "FROSTRELIC";

				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.25f);
		}
	}
}
