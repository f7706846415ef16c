/*
 * Raises the critical damage rate of fire-element attacks by the level's amount. This applies both
 * to the avatar's own attacks and to attacks it makes as leader for a follower. Both paths apply
 * the same rule and are skipped while the avatar is dead.
 */
using UnityEngine;

public class Charm_Burn : Charm_StatusInstance
{
    /// <summary>
    /// Matched through IsSameElementalType; fire by default.
    /// </summary>
    public EDamageElementalType targetElementalType = EDamageElementalType.Fire;

    public int[] addCriticalDamageByLevel = new int[3] { 10, 20, 30 };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // Index 1 gives "+20", which becomes "+20%" once the "%" is appended.
        string value = ((!showAllLevel) ? addCriticalDamageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") : (addCriticalDamageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + addCriticalDamageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)));
        return new Loc.KeywordValue[1]
        {
            new Loc.KeywordValue("PERCENT", value + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAttackUnitBeforeOperation_AsLeader += OnAttackUnitBeforeOperation_AsLeader;
        NetworkAvatar.OnAttackUnitBeforeOperation += OnCalculateDamage;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnAttackUnitBeforeOperation_AsLeader -= OnAttackUnitBeforeOperation_AsLeader;
        NetworkAvatar.OnAttackUnitBeforeOperation -= OnCalculateDamage;
    }

    private void OnAttackUnitBeforeOperation_AsLeader(UnitAvatar follower, UnitAvatar target, DamageInstance instance)
    {
        if (!NetworkAvatar.IsDead && instance.IsSameElementalType(targetElementalType))
        {
            // Added to whatever rate the instance already has, so other bonuses stack with it.
            instance.criticalDamageRate += addCriticalDamageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        }
    }

    private void OnCalculateDamage(UnitAvatar avatar, DamageInstance instance)
    {
        // Same bonus on the path for the avatar's own attacks.
        if (!NetworkAvatar.IsDead && instance.IsSameElementalType(targetElementalType))
        {
            instance.criticalDamageRate += addCriticalDamageByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        }
    }
}
