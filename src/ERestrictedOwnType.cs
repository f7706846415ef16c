/// <summary>
/// Why an item instance may only be owned under a restriction; DungeonManager records it per item
/// instance in its globalItemStatTable. StartingItem: an item the player brought into the run.
/// </summary>
public enum ERestrictedOwnType
{
    StartingItem
}
