/*
 * Gives fire-element hits by the avatar a per-level chance to create a flame ground at the damage
 * point. Enabling the effect subscribes HandleAttack to the avatar's OnAttackUnit event and
 * disabling removes it; BuildKeywords formats the cell size and chance for description text.
 */
using UnityEngine;

public class Charm_FireDamageGround : Charm_Basic
{
    /// <summary>
    /// Percent chance per level index; index 2 gives 2.
    /// </summary>
    public int[] fireDamagePercent = new int[] { 1, 1, 2, 3 };
    /// <summary>
    /// Size passed to CreateFlameGround, shown as CELL with at most one decimal.
    /// </summary>
    public float cell = 1.5f;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string damagePercent;
        if (showAllLevel == false)
        {
            damagePercent = $"{fireDamagePercent.SafeRandomAccess(LevelToIdx(level))}";
        }
        else
        {
            damagePercent = $"{fireDamagePercent.SafeRandomAccess(0)}→{fireDamagePercent.SafeRandomAccess(maxLevel)}";
        }
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("CELL", $"{cell:#.#}"),
            new Loc.KeywordValue("PERCENT", damagePercent, GetPositiveColor(virtualLevelOffset)),
        };
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnAttackUnit += HandleAttack;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnAttackUnit -= HandleAttack;
    }

    void HandleAttack(UnitAvatar arg1, DamageInstance arg2)
    {
        if (NetworkAvatar.IsDead)
            return;
        // Damage from elemental effects cannot trigger a flame ground; only other hits can.
        if (arg2.damageType == EDamageType.ElementalEffectDamage)
            return;

        // Float roll from 0 to 100 compared with <=, so a value of 1 succeeds about once per 100
        // fire hits; an avatar without a flame ground component never triggers it.
        if (arg2.IsSameElementalType(EDamageElementalType.Fire) &&
            UnityEngine.Random.Range(0.0f, 100.0f) <= fireDamagePercent.SafeRandomAccess(CurrentLevelToIdx()) &&
            NetworkAvatar.GetFlameGround())
        {
            NetworkAvatar.GetFlameGround().CreateFlameGround(arg2.damagePoint, cell, 3);
        }
    }
}
