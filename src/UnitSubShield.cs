using System;
using UnityEngine;

/// <summary>
/// A shield a unit carries besides its guard (the off-hand shield of a sword and shield), added
/// to the unit with UnitAvatar.AddSubShield. It blocks the hits that come from within
/// defenseRangeAngle × defenseRangeAngleMultiplier degrees around DefenseDirection (the way it
/// faces) while the damage it blocked since it was added stays below maxGuardPower; each block
/// raises OnGuardSucceeded.
/// </summary>
public class UnitSubShield : MonoBehaviour
{
    public float defenseRangeAngle = 90f;
    public float defenseRangeAngleMultiplier = 1f;
    public int maxGuardPower = 30;
    public Action<DamageInstance, UnitSubShield> OnGuardSucceeded;

    public float BlockedDamage { get; private set; }
    public bool IsBroken => BlockedDamage >= maxGuardPower;
    public Vector2 DefenseDirection => transform.rotation * Vector3.right;

    public void ResetGuardPower()
    {
        BlockedDamage = 0f;
    }

    /// <summary>Blocks the hit if it comes from toAttacker within the range and the shield holds.</summary>
    public bool TryBlock(DamageInstance instance, Vector2 toAttacker)
    {
        if (IsBroken || !isActiveAndEnabled)
        {
            return false;
        }

        float angle = Mathf.Abs(Mathf.DeltaAngle(BratavexUtility.GetAngleFromVector(DefenseDirection), BratavexUtility.GetAngleFromVector(toAttacker)));
        if (angle > defenseRangeAngle * defenseRangeAngleMultiplier / 2f)
        {
            return false;
        }

        BlockedDamage += instance.damage;
        instance.failed = EDamageFailType.Block;
        OnGuardSucceeded?.Invoke(instance, this);
        return true;
    }
}
