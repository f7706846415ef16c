using System;
using System.Collections.Generic;
using Code.GameContents;
using Mirror;
using UnityEngine;

/// <summary>
/// The combo effect of an item category, spawned by a GridInventory once an item of the category
/// is in it. Its steps give, for a number of items of the category, the statuses that come on;
/// Enable(count) puts every reached step's statuses on the avatar, Disable takes them off.
/// </summary>
public class ComboEffectBase : NetworkBehaviour
{
    /// <summary>Items of the category needed, and the statuses ("ID/value") they give.</summary>
    [Serializable]
    public struct ComboStep
    {
        public int count;
        public string[] statuses;
    }

    public ComboStep[] steps = new ComboStep[0];
    public LocalizedString defaultEffect = new LocalizedString();

    [SyncVar] public bool isEnabled;
    /// <summary>The item count of the highest step reached when last enabled (0: none).</summary>
    [SyncVar] public int lastAppliedComboEffectCount;

    private string category;
    protected UnitAvatar avatar;
    private readonly List<StatusInstance> applied = new List<StatusInstance>();

    public void SetAvatar(string category, UnitAvatar avatar)
    {
        this.category = category;
        this.avatar = avatar;
    }

    public void ClearAvatar()
    {
        Disable();
        avatar = null;
    }

    /// <summary>
    /// Turns on the steps that count items reach; necessaryBonusCount is the count of the highest
    /// one. Reports a new effect when that step is higher than the last one applied.
    /// </summary>
    public EComboEnableResult Enable(int count, out int necessaryBonusCount)
    {
        Disable();
        necessaryBonusCount = 0;
        foreach (ComboStep step in steps)
        {
            if (step.count > count)
            {
                continue;
            }
            necessaryBonusCount = Mathf.Max(necessaryBonusCount, step.count);
            foreach (string status in step.statuses)
            {
                StatusInstance instance = StatusDatabase.CreateStatusEntity(status);
                if (instance != null && avatar)
                {
                    instance.SetTarget(avatar);
                    instance.ApplyStatus(true);
                    applied.Add(instance);
                }
            }
        }
        isEnabled = necessaryBonusCount > 0;
        EComboEnableResult result = necessaryBonusCount > lastAppliedComboEffectCount ? EComboEnableResult.Changed_NewEffectEnabled : EComboEnableResult.Unchanged;
        lastAppliedComboEffectCount = necessaryBonusCount;
        return result;
    }

    public void Disable()
    {
        foreach (StatusInstance instance in applied)
        {
            instance.RemoveStatus();
            instance.ClearTarget();
        }
        applied.Clear();
        isEnabled = false;
    }

    /// <summary>The statuses of each step, by the item count that turns it on.</summary>
    public SortedDictionary<int, List<string>> BuildEffectData(UnitAvatar avatar)
    {
        var data = new SortedDictionary<int, List<string>>();
        foreach (ComboStep step in steps)
        {
            data[step.count] = new List<string>(step.statuses);
        }
        return data;
    }

    public string GetDefaultEffectString()
    {
        return defaultEffect.ToString();
    }
}
