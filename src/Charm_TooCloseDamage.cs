using System;
using UnityEngine;

/// <summary>
/// Adds a percentage of damage to the owner's attacks when the target is within `range`, and shows
/// a range marker on the client. The damage bonus changes the damage instance in place through the
/// before-operation attack event, which is attached while the effect is enabled. The marker is
/// created on `OnEnable` and destroyed on `OnDisable`. `LateUpdate` looks up the owner's
/// `PlayerAvatar` at most once per second until it finds it. It then places the marker `range`
/// units from the player toward the aim object, or far off-screen while the effect is off.
/// </summary>
public class Charm_TooCloseDamage : Charm_Basic
{
	public float range = 1f;

	/// <summary>
	/// Percent bonus by level index. Only two entries, so the index is clamped for higher levels.
	/// </summary>
	public float[] additionalDamagePercentByLevel = new float[2] { 10f, 25f };

	public Transform rangeUIPrefab;

	/// <summary>
	/// The marker currently in the scene. Any existing one is destroyed before a new one is made,
	/// so at most one exists.
	/// </summary>
	public Transform rangeUIInstance;

	public PlayerAvatar playerAvatar;

	private Timer updatePlayerAvatarTimer = new Timer(1f);

	private void OnEnable()
	{
		if ((bool)rangeUIInstance)
		{
			UnityEngine.Object.Destroy(rangeUIInstance.gameObject);
			rangeUIInstance = null;
		}
		rangeUIInstance = UnityEngine.Object.Instantiate(rangeUIPrefab, base.transform.position, Quaternion.identity, base.transform);
	}

	private void OnDisable()
	{
		if ((bool)rangeUIInstance)
		{
			UnityEngine.Object.Destroy(rangeUIInstance.gameObject);
			rangeUIInstance = null;
		}
		playerAvatar = null;
	}

	private void LateUpdate()
	{
		// Retries the lookup once per timer period, and only while there is no cached player.
		// `OnDisable` clears the cache, so the lookup runs again after re-enabling.
		if (IsEffectEnabled && updatePlayerAvatarTimer.Update(Time.deltaTime) && (bool)NetworkAvatar && !playerAvatar)
		{
			playerAvatar = NetworkAvatar.GetComponent<PlayerAvatar>();
		}
		if (!base.isClient || !rangeUIInstance || !playerAvatar)
		{
			return;
		}
		if (IsEffectEnabled)
		{
			Vector3 aimOffset = playerAvatar.NetworkaimObject.transform.position - playerAvatar.transform.position;
			// Points the marker at the distance where the bonus stops applying, along the aim
			// direction.
			rangeUIInstance.position = playerAvatar.transform.position + aimOffset.normalized * range;
		}
		else
		{
			// Parks the marker far away instead of destroying it, so the marker can come back
			// without being created again.
			rangeUIInstance.position = new Vector3(-1000f, -1000f, -1000f);
		}
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value;
		if (!showAllLevel)
		{
			value = additionalDamagePercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#") + "%";
		}
		else
		{
			value = additionalDamagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0.#;-#.#") + "%→" + additionalDamagePercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString("#.#") + "%";
		}
		return new Loc.KeywordValue[2]
		{
			new Loc.KeywordValue("RANGE", range.ToString()),
			new Loc.KeywordValue("DAMAGE", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation += HandleAttack;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.OnAttackUnitBeforeOperation -= HandleAttack;
	}

	private void HandleAttack(UnitAvatar target, DamageInstance damage)
	{
		if (NetworkAvatar.IsDead)
		{
			return;
		}
		// Uses the full 3D distance between the two transforms.
		float magnitude = (target.transform.position - NetworkAvatar.transform.position).magnitude;
		if (magnitude <= range)
		{
			// For example, a 40-damage hit at index 1 (25%) gains 10, for 50 in total.
			float bonusDamage = damage.damage * additionalDamagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f;
			damage.damage += bonusDamage;
		}
	}
}
