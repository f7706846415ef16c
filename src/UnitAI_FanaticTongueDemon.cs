using UnityEngine;

/// <summary>
/// Drives a fanatic tongue demon: UnitAI_ApproachAndAttack, its attack starting its spin; while
/// spinning it keeps walking at its target.
/// </summary>
public class UnitAI_FanaticTongueDemon : UnitAI_ApproachAndAttack
{
    private Unit_FanaticTongueDemon tongueDemon;

    protected override bool IsAttacking => tongueDemon.IsAttacking;

    protected override void StartAttack() => tongueDemon.StartAttack();

    protected override void WhileAttacking(Vector2 toTarget)
    {
        if (tongueDemon.IsTurnOnAttackMove)
        {
            Avatar.Move(toTarget);
        }
        else
        {
            Avatar.Stop();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        tongueDemon = GetComponent<Unit_FanaticTongueDemon>();
    }
}
