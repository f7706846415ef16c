using Mirror;

/// <summary>
/// The greatsword. Attack swings it (a dash attack right after a dash), again within a swing's
/// input buffer; the sub attack, when idle, sweeps (the Sweep animation, a special attack), and
/// the blade is transformed while the sweep lasts.
/// </summary>
public class WeaponSimple_GreatSword : WeaponSimple
{
    [SyncVar] public bool isTransformed;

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
        isTransformed = true;
    }

    public override void EndAttackAnimation()
    {
        base.EndAttackAnimation();
        isTransformed = false;
    }

    public override void CancelWeaponAction()
    {
        base.CancelWeaponAction();
        isTransformed = false;
    }
}
