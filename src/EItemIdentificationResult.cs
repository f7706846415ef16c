/// <summary>
/// The outcome of identifying an item in a grid inventory.
/// </summary>
public enum EItemIdentificationResult
{
    Success,
    InventoryFull
}
