using System;
using System.Collections.Generic;
using System.Text;
using Mirror;

/// <summary>
/// A charm that also puts statuses on its avatar while its effect is on: each stat group is a
/// status id and its value by level, applied on enable, re-valued on a level change and taken off
/// on disable. Its item text lists them after the effect line (the elemental line).
/// </summary>
public class Charm_StatusInstance : Charm_Basic
{
    [Serializable]
    public class StatGroup
    {
        public string statusID;
        public int[] valueByLevel = new int[0];
    }

    public StatGroup[] stats = new StatGroup[0];

    private readonly Dictionary<StatGroup, StatusInstance> applied = new Dictionary<StatGroup, StatusInstance>();

    public override string GetEffectString(int idx, int level, int virtualLevelOffset, bool showAllLevel)
    {
        StringBuilder builder = new StringBuilder(base.GetEffectString(idx, level, virtualLevelOffset, showAllLevel));
        AppendElementalString(builder, "\n- ", "", level, virtualLevelOffset, showAllLevel);
        return builder.ToString();
    }

    /// <summary>One line a stat group: its status id and its value at level.</summary>
    protected virtual void AppendElementalString(StringBuilder builder, string bullet, string endl, int level, int virtualLevelOffset, bool showAllLevel)
    {
        foreach (StatGroup stat in stats)
        {
            builder.Append(bullet).Append(stat.statusID).Append(' ').Append(stat.valueByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-0")).Append(endl);
        }
    }

    /// <summary>Tells the owner's client that the icon of this charm's item changed.</summary>
    [TargetRpc]
    public void TargetItemIconDirty(NetworkConnection connection)
    {
        Inventory.UpdatePing(Item.Position);
    }

    protected override void OnEnabledEffect()
    {
        foreach (StatGroup stat in stats)
        {
            StatusInstance instance = StatusDatabase.CreateStatusEntity(stat.statusID, stat.valueByLevel.SafeRandomAccess(CurrentLevelToIdx()));
            if (instance != null)
            {
                instance.SetTarget(NetworkAvatar);
                instance.ApplyStatus(true);
                applied.Add(stat, instance);
            }
        }
    }

    protected override void OnDisabledEffect()
    {
        foreach (StatusInstance instance in applied.Values)
        {
            instance.ClearTarget();
        }
        applied.Clear();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        foreach (KeyValuePair<StatGroup, StatusInstance> pair in applied)
        {
            pair.Value.SetValue(pair.Key.valueByLevel.SafeRandomAccess(LevelToIdx(newLevel)));
        }
    }
}
