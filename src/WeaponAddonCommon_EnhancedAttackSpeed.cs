/// <summary>
/// While enabled, raises the parent weapon's attack speed amplify by attackSpeedAmplify through its
/// Network-prefixed setter, and subtracts the same amount on disable.
/// </summary>
public class WeaponAddonCommon_EnhancedAttackSpeed : WeaponAddon
{
	public float attackSpeedAmplify = 0.5f;

	protected override void OnEnableAddon()
	{
		base.OnEnableAddon();
		parent.NetworkattackSpeedAmplify = parent.attackSpeedAmplify + attackSpeedAmplify;
	}

	protected override void OnDisableAddon()
	{
		base.OnDisableAddon();
		parent.NetworkattackSpeedAmplify = parent.attackSpeedAmplify - attackSpeedAmplify;
	}
}
