/*
 * Raises the owner's attack speed by `additionalAttackSpeed` while enabled. It also raises a guard
 * with the value 90 for the duration of each attack animation, dropping it when the animation
 * ends.
 */
using UnityEngine;

public class WeaponAddon_OppositeAttackGuard : WeaponAddon
{
    public int additionalAttackSpeed = 10;
    /// <summary>
    /// Prevents the guard from being activated twice when attacks overlap, and keeps the stop step
    /// from running when no guard is up.
    /// </summary>
    bool guardStart;

	protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, additionalAttackSpeed);
        parent.Networkowner.OnBeginAttackAnimation += StartOppositeGuard;
        parent.Networkowner.OnEndAttackAnimation += StopOppositeGuard;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat(ECustomStat.AttackSpeed, -additionalAttackSpeed);
        parent.Networkowner.OnBeginAttackAnimation -= StartOppositeGuard;
        parent.Networkowner.OnEndAttackAnimation -= StopOppositeGuard;
        // Drops a guard that may still be up, because the end-of-animation handler is no longer
        // subscribed to do it.
        StopOppositeGuard();
    }

    void StartOppositeGuard(int fireId)
    {
        if (guardStart) return;
        guardStart = true;
        parent.Networkowner.unitAvatar.ActivateGuard(90, true);
    }

    void StopOppositeGuard()
    {
        if (!guardStart) return;
        guardStart = false;
        parent.Networkowner.unitAvatar.InactivateGuard();
        parent.Networkowner.unitAvatar.InactivateGuardCustomAim();
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
