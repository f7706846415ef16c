/// <summary>
/// One status put on a unit: its StatusEntity's stat keyword raised by Value while applied.
/// MAX_HP raises max HP (the current HP keeps its ratio if the entity says so, or when the
/// status is applied on load rather than at run time), MAX_MP raises max MP, INVENTORY_SLOT
/// enlarges the inventory by that many slots, and any other keyword is added to the unit's custom
/// stat of that name. Apply and remove are idempotent.
/// </summary>
public class StatusInstance
{
    private readonly StatusEntity entity;
    private UnitAvatar target;
    private bool applied;

    public StatusInstance(StatusEntity entity, int value)
    {
        this.entity = entity;
        Value = value;
    }

    public int Value { get; private set; }

    public void SetTarget(UnitAvatar unit)
    {
        target = unit;
    }

    /// <summary>Takes the status off its target and forgets it.</summary>
    public void ClearTarget()
    {
        RemoveStatus();
        target = null;
    }

    /// <summary>Changes the value, re-applying the status if it was applied.</summary>
    public void SetValue(int value)
    {
        bool wasApplied = applied;
        RemoveStatus();
        Value = value;
        if (wasApplied)
        {
            ApplyStatus(true);
        }
    }

    /// <summary>One line of a stat sheet: the stat's keyword name (else its id) and its signed value
    /// ("Max HP +6"); with richText the value is coloured green (gain) or red (loss).</summary>
    public string ToString(bool richText, bool percent, bool withSign)
    {
        string value = (withSign && Value >= 0 ? "+" : "") + Value + (percent ? "%" : "");
        if (richText)
        {
            value = (Value >= 0 ? "<color=green>" : "<color=red>") + value + "</color>";
        }
        return (KeywordDatabase.GetEntity(entity.statKeyword)?.Name ?? entity.statKeyword) + " " + value;
    }

    public void ApplyStatus(bool fromRuntime)
    {
        if (!applied && target)
        {
            applied = true;
            Change(Value, !fromRuntime || entity.keepHpRatio);
        }
    }

    public void RemoveStatus()
    {
        if (applied && target)
        {
            applied = false;
            Change(-Value, true);
        }
    }

    private void Change(int value, bool keepHpRatio)
    {
        switch (entity.statKeyword)
        {
            case "MAX_HP":
                target.AddMaxHp(value, keepHpRatio);
                break;
            case "MAX_MP":
                target.AddMaxMp(value);
                break;
            case "INVENTORY_SLOT":
                target.Inventory.AddStorage((short)value);
                break;
            default:
                target.AddCustomStatUnsafe(entity.statKeyword, value);
                break;
        }
    }
}
