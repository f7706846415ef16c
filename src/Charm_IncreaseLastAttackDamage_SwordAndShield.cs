/*
 * Adds damage to the last hit of a combo and keeps a networked crown object beside the avatar
 * while the charm is active. Enabling hooks the weapon's swing and attack-animation events and
 * spawns the crown on the server. Disabling unhooks those events and destroys the crown. The
 * teleport handler is hooked for the whole connection instead, and it only moves the crown when
 * one exists.
 */
using System;
using Mirror;
using UnityEngine;

public class Charm_IncreaseLastAttackDamage_SwordAndShield : Charm_Basic
{
	public GameObject crownPrefab;

	/// <summary>
	/// Percent added to the final-combo projectile: index 0 adds 20 and index 1 adds 40.
	/// </summary>
	public float[] damagePercentByLevel = new float[2] { 20f, 40f };

	private CrownOfPride crownObject;

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		// The crown is spawned below even when there is no WeaponController.
		if ((bool)WeaponController)
		{
			WeaponController.OnSwingCreated += AddDamageSwing;
			WeaponController.OnBeginAttackAnimation += OnBeginAttackAnimation;
		}
		GameObject crownInstance = UnityEngine.Object.Instantiate(crownPrefab, NetworkAvatar.transform.position, Quaternion.identity);
		crownObject = crownInstance.GetComponent<CrownOfPride>();
		crownObject.SetOwner(NetworkAvatar);
		NetworkServer.Spawn(crownInstance);
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnSwingCreated -= AddDamageSwing;
			WeaponController.OnBeginAttackAnimation -= OnBeginAttackAnimation;
		}
		if ((bool)crownObject)
		{
			NetworkServer.Destroy(crownObject.gameObject);
			crownObject = null;
		}
	}

	protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);
		// This handler is subscribed on connect rather than on enable, so it pairs with the
		// unsubscribe in OnDisconnected.
		NetworkAvatar.OnSetPositionServerside += HandleTeleport;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();
		NetworkAvatar.OnSetPositionServerside -= HandleTeleport;
	}

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
		}
		else
		{
			value = damagePercentByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
			value += "→";
			value += damagePercentByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("DAMAGE", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	private void HandleTeleport(Vector3 position, bool teleport)
	{
		// Ordinary position changes are ignored; only teleports move the crown to the new
		// position.
		if (teleport && (bool)crownObject)
		{
			crownObject.transform.position = position;
		}
	}

	private void OnBeginAttackAnimation(int swingId)
	{
		// Only the swing whose id matches the current weapon's finalComboIdx makes the crown
		// create its critical swing.
		if ((bool)WeaponController && (bool)WeaponController.currentWeapon && swingId == WeaponController.currentWeapon.finalComboIdx && (bool)crownObject)
		{
			crownObject.CreateCriticalSwing();
		}
	}

	private void AddDamageSwing(bool isFinalCombo, ProjectileBase projectile)
	{
		// The damage percent is read from the current level when each swing is created, so level
		// changes need no separate hook.
		if (isFinalCombo)
		{
			float num = damagePercentByLevel[CurrentLevelToIdx()];
			projectile.additionalDamagePercent += num;
		}
	}
}
