using System;
using Mirror;

/// <summary>
/// The greatsword. Attack swings it (a dash attack right after a dash), again within a swing's
/// input buffer; the sub attack, when idle, sweeps (the Sweep animation, a special attack), and
/// the blade is transformed while the sweep lasts, or always while an add-on keeps it so.
/// The flags below are the greatsword's forms that its add-ons switch on.
/// </summary>
public class WeaponSimple_GreatSword : WeaponSimple
{
    [SyncVar] public bool isTransformed;
    public bool isAlwaysTransformed;
    /// <summary>Raised on the server each time the blade's transformation changes.</summary>
    public Action<bool> OnTransformChangedServerside;
    public Timer sweepTimer = new Timer(0.8f);
    public bool doubleWhirlwind;
    public bool longCharge;
    public bool outsideBonus;
    public bool quickSweep;
    public bool rapidWhirlwind;
    public bool superQuickSweep;
    public bool tripleCombo;

    public override int GetWeaponParameter(string parameterName)
    {
        if (parameterName == "IsTransformed")
        {
            return isTransformed ? 1 : 0;
        }
        return base.GetWeaponParameter(parameterName);
    }

    public void SetAlwaysTransformed(bool value)
    {
        isAlwaysTransformed = value;
        SetTransformed(value);
    }

    private void SetTransformed(bool value)
    {
        if (isTransformed == value)
        {
            return;
        }
        isTransformed = value;
        if (isServer)
        {
            OnTransformChangedServerside?.Invoke(value);
        }
    }

    public override void AttackButtonDown(int dashAttack)
    {
        base.AttackButtonDown(dashAttack);
        TriggerAttack(dashAttack);
    }

    public override void SubAttackButtonDown()
    {
        base.SubAttackButtonDown();
        if (Networkowner.currentWeaponSwing == -1)
        {
            Networkowner.SetAnimationTrigger(AnimHashContainer.Instance.SweepHash);
        }
    }

    public override void StartSpecialAttackAnimation(int idx)
    {
        base.StartSpecialAttackAnimation(idx);
        SetTransformed(true);
    }

    public override void EndAttackAnimation()
    {
        base.EndAttackAnimation();
        SetTransformed(isAlwaysTransformed);
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        SetTransformed(isAlwaysTransformed);
    }
}
