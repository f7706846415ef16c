/*
 * Raises the owner's final weapon damage by a fixed amount for each burn stack the owner has on
 * any creature. Every 0.2 seconds OnUpdate sums those stacks, withdraws the old bonus and applies
 * the new one. The field added holds exactly what is currently applied, so the bonus can be undone
 * on disable. A separate countdown drops the bonus after defaultDuration seconds without a new
 * debuff, because each added debuff resets durationTimer.
 */
using UnityEngine;
using static Loc;

public class Charm_BurnWeaponDamage : Charm_Basic
{
    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string countValue;
        if (!showAllLevel)
        {
            countValue = addDamageByStackedBurn.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            countValue = addDamageByStackedBurn.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + addDamageByStackedBurn.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        return new KeywordValue[]
        {
            new KeywordValue("TIME", defaultDuration.ToString("0.#")),
            new KeywordValue("COUNT", countValue, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    /// <summary>
    /// Bonus per stack, by level index; at index 2 with 3 stacks in total the bonus is 6 × 3 = 18.
    /// </summary>
    public int[] addDamageByStackedBurn = new int[] { 2, 4, 6, 8, 10 };
    public Timer checkTimer = new Timer(0.2f);
    public float defaultDuration = 15f;

    private float durationTimer = 0f;
    private int added = 0;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAddedDebuffOnTarget += new System.Action<CharacterDebuff, string>(this.OnAddedDebuffOnTarget);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnAddedDebuffOnTarget -= new System.Action<CharacterDebuff, string>(this.OnAddedDebuffOnTarget);
        // Withdrawing exactly added and then zeroing it keeps the stat balanced across repeated
        // enables and disables.
        NetworkAvatar.AddCustomStat(ECustomStat.FinalWeaponDamage, -added);
        added = 0;
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        checkTimer.AddTimer(99);
    }

    private void OnAddedDebuffOnTarget(CharacterDebuff debuff, string id)
    {
        durationTimer = 0f;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (added != 0)
        {
            // This countdown runs only while a bonus is applied, and after 15 seconds without a
            // new debuff the whole bonus is withdrawn.
            durationTimer += Time.deltaTime;
            if (durationTimer >= defaultDuration)
            {
                NetworkAvatar.AddCustomStat(ECustomStat.FinalWeaponDamage, -added);
                added = 0;
                durationTimer = 0f;
            }
        }

        if (checkTimer.Update(Time.deltaTime))
        {
            if (NetworkAvatar && IsEffectEnabled)
            {
                var count = 0;
                foreach (var creature in CombatManager.Instance.AllCreatures)
                {
                    if (creature)
                    {
                        foreach (var debuff in creature.Debuffs)
                        {
                            // Every burn from the owner counts, weighted by its current stack.
                            if (debuff is CharacterDebuff_Burn && debuff.NetworkAttacker == NetworkAvatar)
                            {
                                count += debuff.CurrentStack;
                            }
                        }
                    }
                }

                // The old bonus comes off before the new one goes on, so the stat never holds two
                // bonuses at once.
                NetworkAvatar.AddCustomStat(ECustomStat.FinalWeaponDamage, -added);
                added = addDamageByStackedBurn.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) * count;
                NetworkAvatar.AddCustomStat(ECustomStat.FinalWeaponDamage, added);
            }
        }
    }
}
