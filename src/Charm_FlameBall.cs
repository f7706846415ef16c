/*
 * On each basic attack swing of the weapon controller, spawns a flame ball bullet at the avatar
 * aimed at the client-side aim point, passing zero damage and zero faction layers.
 */
using UnityEngine;

public class Charm_FlameBall : Charm_Basic
{
	public GameObject flameBallPrefab;

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		// Without a weapon controller the charm does nothing, and the same check guards the
		// unsubscription.
		if ((bool)WeaponController)
		{
			WeaponController.OnBaisAttackSwing += HandleSwing;
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if ((bool)WeaponController)
		{
			WeaponController.OnBaisAttackSwing -= HandleSwing;
		}
	}

	private void HandleSwing(int swingId)
	{
		if (!NetworkAvatar.IsDead)
		{
			Bullet.Pool.Spawn(flameBallPrefab, NetworkAvatar.transform.position, useGlobalScale: true, EDamageFromType.None, "Charm_FlameBall", 0f, 0, 0f, NetworkAvatar, 0L, WeaponController.shoulder.Position.y, NetworkAvatar.transform.position, WeaponController.aimedPositionClientside);
		}
	}

	public override bool Weaved()
	{
		return true;
	}
}
