/*
 * Finds equipped magic charms whose contained magic is a bolt skill and raises their extra cost by
 * the level's percentage. When those charms create magic, the bolt becomes a three-shot volley
 * with reduced damage per shot. Affected charms are kept in a list so the exact cost added can be
 * taken back. A refresh clears and rescans, disable clears, and a level change swaps the old
 * level's cost for the new one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_BoltMagicMultiShot : Charm_Basic
{
    public int[] additionalCostPercent = new int[3] { 50, 60, 70 };

    public float[] multiShotDamageRatioByLevel = new float[3] { 0.5f, 0.66f, 0.75f };

    /// <summary>
    /// Charms that currently carry this charm's cost increase and creation hook; each one has had
    /// the current level's cost added exactly once.
    /// </summary>
    private List<IMagicCharm> appliedMagicCharms = new List<IMagicCharm>();

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value = ((!showAllLevel) ? (additionalCostPercent.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString() + "%") : (additionalCostPercent.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + additionalCostPercent.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp) + "%"));
        // Shows the damage lost per shot rather than the kept ratio: 0.66 displays as 1 − 0.66 =
        // "34%".
        string value2 = ((!showAllLevel) ? (1f - multiShotDamageRatioByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%") : ((1f - multiShotDamageRatioByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%") + "→" + (1f - multiShotDamageRatioByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString("#.#%")));
        return new Loc.KeywordValue[2]
        {
            new Loc.KeywordValue("COST", value, Charm_Basic.GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("DAMAGERATIO", value2, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    public override void OnCharmEffectRefreshed()
    {
        base.OnCharmEffectRefreshed();
        if (IsEffectEnabled)
        {
            // Clearing first keeps a refresh from subscribing, and adding cost, a second time to
            // charms already in the list.
            Clear();
            CheckInventory();
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        Clear();
    }

    private void CheckInventory()
    {
        CurrentLevelToIdx();
        for (sbyte b = 0; b < NetworkAvatar.Inventory.Width; b++)
        {
            for (sbyte b2 = 0; b2 < NetworkAvatar.Inventory.Height; b2++)
            {
                NewItemOwnInstance newItemOwnInstance = NetworkAvatar.Inventory.FindItem(new ItemPosition(b, b2));
                // A charm qualifies only if it has an IMagicCharm component whose contained magic
                // prefab carries an ActiveSkill_Bolt.
                if (newItemOwnInstance != null && (bool)newItemOwnInstance.Charm && newItemOwnInstance.Charm.TryGetComponent<IMagicCharm>(out var value) && (bool)value.ContainedMagic && (bool)value.ContainedMagic.magicPrefab && value.ContainedMagic.magicPrefab.GetComponent<ActiveSkill>() is ActiveSkill_Bolt)
                {
                    value.OnCreateMagic += OnCreateMagic;
                    value.AdditionalCost += additionalCostPercent.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
                    appliedMagicCharms.Add(value);
                }
            }
        }
    }

    private void Clear()
    {
        CurrentLevelToIdx();
        foreach (IMagicCharm appliedMagicCharm in appliedMagicCharms)
        {
            // Subtracts the current level's amount, which matches what was added because
            // OnUpdatedLevel keeps the two in step.
            appliedMagicCharm.AdditionalCost -= additionalCostPercent.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
            appliedMagicCharm.OnCreateMagic -= OnCreateMagic;
        }
        appliedMagicCharms.Clear();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        foreach (IMagicCharm appliedMagicCharm in appliedMagicCharms)
        {
            // Example: moving from index 0 to 1 removes 50 and adds 60, so the charm's cost stays
            // raised by 60.
            int oldIdx = LevelToIdx(oldLevel);
            appliedMagicCharm.AdditionalCost -= additionalCostPercent.SafeRandomAccess(oldIdx, ArrayExtensions.ERandomAccessType.Clamp);
            int newIdx = LevelToIdx(newLevel);
            appliedMagicCharm.AdditionalCost += additionalCostPercent.SafeRandomAccess(newIdx, ArrayExtensions.ERandomAccessType.Clamp);
        }
    }

    private void OnCreateMagic(IMagicCharm charm, ActiveSkill skill)
    {
        // Only bolt skills created by a Charm_Magic are changed.
        if (!(charm is Charm_Magic) || !(skill is ActiveSkill_Bolt activeSkill_Bolt))
        {
            return;
        }
        // Three shots, each at the level's damage ratio, for example 0.5 at index 0.
        activeSkill_Bolt.SetMultiShot(3, multiShotDamageRatioByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp));
    }
}
