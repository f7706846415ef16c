/// <summary>
/// The result handed to GridInventory.ItemAdditionDelegate; no caller names a value of it.
/// </summary>
public enum ItemAdditionResult
{
}
