/*
 * Shows a signed per-level damage value in the tooltip and keeps a reference to the most recently
 * activated weapon. The reference is cleared when the charm is disabled. Activating a weapon first
 * clears the old reference, so Apply always stores the new one.
 */
using UnityEngine;
public class Charm_SwordDamage : Charm_Basic
{
    public int[] damageByLevel = new int[0];

    WeaponSimple applied;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // string_int량의 문자열, 최종 범위 계산
        string damage;
        if (!showAllLevel)
            damage = damageByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            damage = damageByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + damageByLevel.SafeRandomAccess(maxLevel);

        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("DAMAGE", damage, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        Remove();
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);
        Remove();
        Apply(weapon);
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
    }

    void Apply(WeaponSimple weapon)
    {
        if (!weapon)
            return;

        // Apply stores a weapon only when none is held. That is why OnWeaponActivated calls Remove
        // first.
        if(!applied)
        {
            applied = weapon;
        }
    }

    void Remove()
    {
        if(applied)
        {
            applied = null;
        }
    }

}
