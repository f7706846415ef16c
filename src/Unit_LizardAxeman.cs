using UnityEngine;

/// <summary>
/// A lizard soldier with an axe that flies into a rage once its HP falls to rageHpRatio: raging, it
/// stops keeping its distance and swings by itself whenever what it aims at is within
/// rageAttackRange.
/// </summary>
public class Unit_LizardAxeman : Unit_Soldier
{
    [Header("Lizard Axeman")]
    public float rageHpRatio = 0.3f;
    public float rageAttackRange = 2f;

    public bool IsRageMode => !IsDead && HpRatio <= rageHpRatio;

    protected override void Update()
    {
        base.Update();
        if (isServer && IsRageMode && !IsAttacking && Vector2.Distance(CurrentLookingPosition, transform.position) <= rageAttackRange)
        {
            StartAttack();
        }
    }
}
