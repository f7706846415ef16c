using UnityEngine;

/// <summary>
/// The short sword with a shield in the off hand. Attack swings the sword (a dash attack right
/// after a dash), again within a swing's input buffer; holding the sub attack raises the guard
/// (the Guard animation, whose clip starts and stops the owner's guard). The shield is a sub
/// shield of the owner while the weapon is held.
/// </summary>
public class WeaponSimple_SwordAndShield : WeaponSimple
{
    public UnitSubShield shield;
    public bool isGuardAnimationTurnedOn;
    /// <summary>The sword-and-shield forms that its add-ons switch.</summary>
    public bool isSweepAvailable = true;
    public bool chargedSweep;
    public bool shieldThrowing;
    public bool guardSweep;

    private UnitAvatar shieldOwner;

    protected override void OnInitialized(WeaponControllerSimple controller)
    {
        RemoveShield();
        if (controller && shield)
        {
            shieldOwner = controller.unitAvatar;
            shieldOwner.AddSubShield(shield);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RemoveShield();
    }

    private void RemoveShield()
    {
        if (shieldOwner)
        {
            shieldOwner.RemoveSubShield(shield);
        }
        shieldOwner = null;
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        if (isGuardAnimationTurnedOn)
        {
            return;
        }
        TriggerAttack(dashAttack);
    }

    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();
        if (Networkowner.currentWeaponSwing != -1)
        {
            return;
        }
        isGuardAnimationTurnedOn = true;
        Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, true);
    }

    public override void SubAttackButtonUp()
    {
        base.SubAttackButtonUp();
        isGuardAnimationTurnedOn = false;
        Networkowner.SetAnimationBool(AnimHashContainer.Instance.GuardHash, false);
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        isGuardAnimationTurnedOn = false;
    }
}
