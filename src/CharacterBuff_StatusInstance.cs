using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A buff that puts statuses on its target while it runs: each entry of add (a status id and
/// its value) with the value times the stack count and the amplification, rebuilt when it stacks
/// and taken off when it ends.
/// </summary>
public class CharacterBuff_StatusInstance : CharacterBuff
{
    [Serializable]
    public class StatusValue
    {
        public string id;
        public int value;
    }

    public string buffID;
    public int maxStackCount = 1;
    public StatusValue[] add = new StatusValue[0];

    private readonly List<StatusInstance> applied = new List<StatusInstance>();

    public override string ID => buffID;
    public override int MaxStackCount => maxStackCount;

    protected override void ApplyStatusInner()
    {
        foreach (StatusValue status in add)
        {
            StatusInstance instance = StatusDatabase.CreateStatusEntity(status.id, Mathf.RoundToInt(status.value * CurrentStack * Amplified));
            if (instance != null)
            {
                instance.SetTarget(Target);
                instance.ApplyStatus(true);
                applied.Add(instance);
            }
        }
    }

    protected override void RemoveStatusInner()
    {
        foreach (StatusInstance instance in applied)
        {
            instance.RemoveStatus();
        }
        applied.Clear();
    }
}
