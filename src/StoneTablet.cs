using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The effect object of a stone tablet item, in a grid inventory or engraved into it. It changes
/// the inventory's matrices at cells given as offsets from its own cell (query), turned by its
/// rotation in quarter turns: level, ignore-criteria, disable or level multiplier. It takes effect
/// only while every cell of conditionQuery holds an item. The inventory takes all tablet effects
/// off (RemoveEffect) when it gets write permission and puts them back (ApplyEffect) on release.
/// </summary>
public class StoneTablet : NetworkBehaviour
{
    public enum EEffectType
    {
        Level,
        IgnoreCriteria,
        Disable,
        MultiplyLevel
    }

    /// <summary>A cell (an offset in a query, a grid cell once resolved), the matrix and the amount.</summary>
    [Serializable]
    public struct AdditionEffectData
    {
        public ItemPosition pos;
        public EEffectType type;
        public int value;
    }

    [Header("Stone Tablet")]
    public bool isRotatable;
    public List<ItemPosition> conditionQuery = new List<ItemPosition>();
    public List<AdditionEffectData> query = new List<AdditionEffectData>();

    [SyncVar] public int instanceID;
    [SyncVar] public int entityID;
    [SyncVar] public sbyte xIdx;
    [SyncVar] public sbyte yIdx;
    [SyncVar] public int rotation;

    private GridInventory inventory;
    private readonly List<AdditionEffectData> applied = new List<AdditionEffectData>();

    public void Connect(GridInventory inventory)
    {
        this.inventory = inventory;
    }

    public void Disconnect()
    {
        RemoveEffect();
        inventory = null;
    }

    public void ApplyEffect()
    {
        RemoveEffect();
        if (!inventory)
        {
            return;
        }
        applied.AddRange(Resolve(inventory, conditionQuery, query, inventory.Width, inventory.Height, inventory.CurrentInventoryStorage, xIdx, yIdx, rotation));
        foreach (AdditionEffectData data in applied)
        {
            var matrix = Matrix(inventory, data.type);
            matrix[data.pos] = matrix.TryGetValue(data.pos, out int v) ? v + data.value : data.value;
        }
    }

    public void RemoveEffect()
    {
        foreach (AdditionEffectData data in applied)
        {
            var matrix = Matrix(inventory, data.type);
            if (matrix.TryGetValue(data.pos, out int v))
            {
                matrix[data.pos] = v - data.value;
            }
        }
        applied.Clear();
    }

    /// <summary>Turns the tablet a quarter and tells the clients.</summary>
    public void Rotate()
    {
        rotation = (rotation + 1) % 4;
        inventory?.SendMessageTabletRotated(this, rotation);
    }

    /// <summary>
    /// The grid cells a tablet at (x, y) turned by rotation affects, inside the grid's width,
    /// height and storage; none unless every condition cell holds an item.
    /// </summary>
    public static List<AdditionEffectData> Resolve(GridInventory inventory, List<ItemPosition> conditionQuery, List<AdditionEffectData> query,
        int width, int height, int storage, int x, int y, int rotation)
    {
        var result = new List<AdditionEffectData>();
        ItemPosition origin = new ItemPosition(x, y);
        foreach (ItemPosition offset in conditionQuery)
        {
            if (inventory.FindItem(origin + Turn(offset, rotation)) == null)
            {
                return result;
            }
        }
        foreach (AdditionEffectData data in query)
        {
            ItemPosition pos = origin + Turn(data.pos, rotation);
            if (pos.x >= 0 && pos.x < width && pos.y >= 0 && pos.y < height && pos.y * width + pos.x < storage)
            {
                result.Add(new AdditionEffectData { pos = pos, type = data.type, value = data.value });
            }
        }
        return result;
    }

    private static ItemPosition Turn(ItemPosition offset, int rotation)
    {
        for (int i = 0; i < ((rotation % 4) + 4) % 4; i++)
        {
            offset = new ItemPosition(-offset.y, offset.x);
        }
        return offset;
    }

    private static SyncDictionary<ItemPosition, int> Matrix(GridInventory inventory, EEffectType type)
    {
        switch (type)
        {
            case EEffectType.IgnoreCriteria: return inventory.ignoreCriteriaMatrix;
            case EEffectType.Disable: return inventory.disableMatrix;
            case EEffectType.MultiplyLevel: return inventory.multiplyLevelMatrix;
            default: return inventory.levelMatrix;
        }
    }
}
