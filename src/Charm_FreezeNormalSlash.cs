/*
 * Lets a basic attack hit spawn an extra ice slash collision at the victim. Its chance is scaled
 * by the weapon's per-swing attack weight, and its damage comes from the avatar's physical and ice
 * damage stats. When a slash spawns, a flag makes the next OnUpdate restart the interval timer.
 * HandleAttack will not roll again until that timer passes its check, so at most one slash spawns
 * per interval. The slash visual is sent to clients through a Mirror ClientRpc.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FreezeNormalSlash : Charm_Basic
{
	[Header("IceSlash")]
	public string damageId = "Charm_FreezeNormalSlash";

	public GameObject collisionPrefab;

	public GameObject slashFxPrefab;

	/// <summary>
	/// Chance in percent per level index, multiplied by the weapon's AttackWeightPerSwing before
	/// use.
	/// </summary>
	public float[] slashChanceByLevel = new float[1] { 10f };

	/// <summary>
	/// Percent of the physical and ice damage stats that the slash deals.
	/// </summary>
	public float[] slashDamageMultiplierByLevel = new float[1] { 1f };

	public int staggeringLevel = 1;

	public float externalForcePower = 1f;

	public Timer slashIntervalTimer = new Timer(0.4f, runImmediately: false, randomizeInitTime: false);

	private bool slashCreated;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		float attackWeight = 1f;
		// With no avatar or no equipped weapon, the tooltip uses a weight of 1.
		if ((bool)avatar && avatar.TryGetComponent<WeaponControllerSimple>(out var weaponController) && (bool)weaponController.currentWeapon)
		{
			attackWeight = weaponController.currentWeapon.AttackWeightPerSwing;
		}
		string text;
		if (!showAllLevel)
		{
			// With a weight of 0.5 and a level value of 10, the tooltip reads "5%".
			text = (slashChanceByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) * attackWeight).ToString("0.#") + "%";
		}
		else
		{
			text = (slashChanceByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) * attackWeight).ToString("0.#") + "→" + (slashChanceByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp) * attackWeight).ToString("0.#") + "%";
		}
		string damageText;
		if (!showAllLevel)
		{
			damageText = slashDamageMultiplierByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#") + "%";
		}
		else
		{
			damageText = slashDamageMultiplierByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#") + "→" + slashDamageMultiplierByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString("0.#") + "%";
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("CHANCE", text, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
			new Loc.KeywordValue("DAMAGE", damageText, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnBasicAttack += HandleAttack;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnBasicAttack -= HandleAttack;
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		// After a slash the timer is set back to zero. It then gathers frame time until its check
		// passes again.
		if (slashCreated)
		{
			slashCreated = false;
			slashIntervalTimer.Ratio = 0f;
		}
		if (!slashIntervalTimer.Check())
		{
			slashIntervalTimer.AddTimer(Time.deltaTime);
		}
	}

	private void HandleAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile)
	{
		if (!WeaponController || !WeaponController.currentWeapon || !slashIntervalTimer.Check())
		{
			return;
		}
		// Example: a value of 10 with a weight of 1.0 gives 10, so a uniform roll up to 0.1 spawns
		// a slash.
		float slashChance = slashChanceByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) * WeaponController.currentWeapon.AttackWeightPerSwing;
		if (Random.Range(0f, 1f) <= slashChance / 100f)
		{
			// Each stat is scaled by the multiplier read as a percent. With physical 100, ice 50
			// and a multiplier of 100, the base is 100 + 50 = 150.
			float physicalDamage = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * slashDamageMultiplierByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f;
			float iceDamage = NetworkAvatar.GetCustomStat(ECustomStat.IceDamage) * slashDamageMultiplierByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f;
			float slashDamage = physicalDamage + iceDamage;
			// The three bonuses compound in order. A base of 150 with +10%, +20% and +0% becomes
			// 165, then 198, then stays 198.
			slashDamage += slashDamage * NetworkAvatar.GetCustomStat(ECustomStat.WeaponDamageBonus) / 100f;
			slashDamage += slashDamage * NetworkAvatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus) / 100f;
			slashDamage += slashDamage * NetworkAvatar.GetCustomStat(ECustomStat.FinalWeaponDamage) / 100f;
			// The direction points from the avatar to the victim, turned by up to 20 degrees
			// either way.
			Vector2 slashDirection = BratavexUtility.GetVector2FromAngle(BratavexUtility.GetAngle(victim.transform.position - NetworkAvatar.transform.position) + Random.Range(-20f, 20f));
			float rangeBonus = NetworkAvatar.GetCustomStat(ECustomStat.WeaponRange) / 100f;
			// The start point jitters within 0.2 units of the victim, and the collision runs one
			// unit along the direction from there.
			Vector2 slashStart = (Vector2)victim.transform.position + Random.insideUnitCircle * 0.2f;
			// Spawned as physical, then switched to ice on the next line and given the avatar's
			// weapon critical bonuses.
			MeleeCollision meleeCollision = MeleeCollision.Pool.Spawn(collisionPrefab.gameObject, slashStart, useGlobalScale: false, EDamageFromType.None, damageId, slashDamage, staggeringLevel, externalForcePower, NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), 0f, slashStart, slashStart + slashDirection, null, null, rangeBonus, EDamageElementalType.Physical, createAttackFx: true);
			meleeCollision.elementalType = EDamageElementalType.Ice;
			meleeCollision.additionalCriticalChancePercent += NetworkAvatar.GetCustomStatUnsafe("WEAPONCRITICAL");
			meleeCollision.additionalCriticalDamageRate += NetworkAvatar.GetCustomStatUnsafe("WEAPONCRITICALDAMAGE");
			slashCreated = true;
			// The angle and range bonus go to clients so the visual matches the collision's
			// direction and reach.
			RpcCreateFx(slashStart, BratavexUtility.GetAngle(slashDirection), rangeBonus);
		}
	}

	[ClientRpc]
	private void RpcCreateFx(Vector3 position, float angle, float rangeBonus)
	{
		if (!(slashFxPrefab == null))
		{
			SpriteFx spriteFx = SpriteFx.Pool.Spawn(slashFxPrefab, position, null);
			// Adds 70 degrees to the travel angle and randomly flips the result by 180 degrees.
			spriteFx.SetRotation(new Vector3(0f, 0f, angle + 70f + ((BratavexUtility.GetRandomSign() == 1) ? 180 : 0)));
			// A range bonus of 0.2 scales the effect to 1.2.
			spriteFx.SetScale(Vector3.one * (1f + rangeBonus));
		}
	}
}
