/*
 * Adds fire, ice and lightning damage in proportion to the avatar's damage reduction stat. AddStat
 * and RemoveStat are paired through added and addedValue, so the exact amount that was added is
 * the amount later subtracted. A one-second timer in OnUpdate triggers a refresh, which removes
 * and re-adds the bonus so it follows changes in damage reduction and level.
 */
using UnityEngine;

public class Charm_AddStatByDefense : Charm_StatusInstance
{
    public int[] addByLevel = new int[] { 1, 1, 2 };
    /// <summary>
    /// Guards against adding twice or removing what was never added. addedValue holds the amount
    /// currently applied.
    /// </summary>
    private bool added = false;
    private int addedValue = 0;

    private Timer refreshTimer = new Timer(1f);

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueString;
        if (!showAllLevel)
        {
            int value = addByLevel.SafeRandomAccess(LevelToIdx(level));
            valueString = value.ToString("+0;-#");
        }
        else
        {
            int minValue = addByLevel.SafeRandomAccess(0);
            int maxValue = addByLevel.SafeRandomAccess(maxLevel);
            valueString = $"{minValue.ToString("+0;-#")}→{maxValue}";
        }

        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("VALUE", valueString, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        AddStat();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        RemoveStat();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The periodic refresh runs only while the avatar is alive and the effect is enabled.
        if (!NetworkAvatar.IsDead && IsEffectEnabled && refreshTimer.Update(Time.deltaTime))
            OnCharmEffectRefreshed();
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();

        // Exceptions from the stat update are logged rather than allowed to propagate.
        try
        {
            RemoveStat();
            AddStat();
        }
        catch (System.Exception ex)
        {
            Debug.LogError((object)("Error in UpdateCustomStat: " + ex.Message));
        }
    }

    private void AddStat()
    {
        if (!added)
        {
            added = true;

            int damageReduction = NetworkAvatar.GetCustomStat(ECustomStat.DamageReduction);
            // Example: a level value of 2 and damage reduction of 37 give FloorToInt(3.7) = 3, so
            // each element gains +6. A reduction below 10 adds nothing.
            addedValue = addByLevel.SafeRandomAccess(CurrentLevelToIdx()) * Mathf.FloorToInt(damageReduction/10f);
            Debug.Log("AddStat: " + addedValue.ToString());

            NetworkAvatar.AddCustomStat(ECustomStat.FireDamage, addedValue);
            NetworkAvatar.AddCustomStat(ECustomStat.IceDamage, addedValue);
            NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, addedValue);
        }
    }

    /// <summary>
    /// Subtracts the stored amount instead of recomputing it, so changes in level or damage
    /// reduction since the add leave no residue.
    /// </summary>
    private void RemoveStat()
    {
        if (added)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.FireDamage, -addedValue);
            NetworkAvatar.AddCustomStat(ECustomStat.IceDamage, -addedValue);
            NetworkAvatar.AddCustomStat(ECustomStat.LightningDamage, -addedValue);
            added = false;
            addedValue = 0;
        }
    }
}
