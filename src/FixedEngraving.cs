using System.Collections.Generic;

/// <summary>
/// A stone tablet engraved for good into a grid inventory (server side): the cells it changes
/// were fixed when it was engraved and no longer follow the items. The inventory adds these
/// amounts to its matrices on each release of write permission and takes them off on each grant.
/// </summary>
public class FixedEngraving
{
    public int entityID;
    public int instanceID;
    public bool createdByExternalSystem;
    public Dictionary<ItemPosition, int> fixedLevel = new Dictionary<ItemPosition, int>();
    public Dictionary<ItemPosition, int> fixedIgnoreCriteria = new Dictionary<ItemPosition, int>();
    public Dictionary<ItemPosition, int> fixedDisable = new Dictionary<ItemPosition, int>();
    public Dictionary<ItemPosition, int> fixedMultiplyLevel = new Dictionary<ItemPosition, int>();

    public FixedEngraving(int entityID, int instanceID, bool createdByExternalSystem)
    {
        this.entityID = entityID;
        this.instanceID = instanceID;
        this.createdByExternalSystem = createdByExternalSystem;
    }

    /// <summary>Fixes the cells a tablet with these queries at (x, y) affects now.</summary>
    public void ApplyEffect(GridInventory inventory, List<ItemPosition> conditionQuery, List<StoneTablet.AdditionEffectData> query,
        int width, int height, int storage, sbyte x, sbyte y, int rotation)
    {
        LoadEffect(StoneTablet.Resolve(inventory, conditionQuery, query, width, height, storage, x, y, rotation));
    }

    /// <summary>Adds resolved cells (grid positions) to the fixed amounts.</summary>
    public void LoadEffect(List<StoneTablet.AdditionEffectData> effects)
    {
        foreach (StoneTablet.AdditionEffectData data in effects)
        {
            var table = data.type == StoneTablet.EEffectType.IgnoreCriteria ? fixedIgnoreCriteria
                : data.type == StoneTablet.EEffectType.Disable ? fixedDisable
                : data.type == StoneTablet.EEffectType.MultiplyLevel ? fixedMultiplyLevel : fixedLevel;
            table[data.pos] = table.GetValueOrDefault(data.pos) + data.value;
        }
    }

    /// <summary>Drops the fixed amounts (the inventory has taken them off under write permission).</summary>
    public void RemoveEffect()
    {
        fixedLevel.Clear();
        fixedIgnoreCriteria.Clear();
        fixedDisable.Clear();
        fixedMultiplyLevel.Clear();
    }
}
