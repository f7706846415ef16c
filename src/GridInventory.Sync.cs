using Mirror;

/// <summary>
/// The other half of GridInventory: Mirror's change callback of the item grid.
/// </summary>
public partial class GridInventory
{
    /// <summary>
    /// Each change of a slot is announced to the server's listeners and to the client's view
    /// (OnItemUpdatedForClient with the slot's item, null once it is emptied).
    /// </summary>
    private void HandleInventoryMatrixChanged(SyncDictionary<ItemPosition, NewItemOwnInstance>.Operation op, ItemPosition pos, NewItemOwnInstance item)
    {
        if (isServer)
        {
            OnItemUpdatedForServer?.Invoke();
        }
        OnItemUpdatedForClient?.Invoke(op == SyncDictionary<ItemPosition, NewItemOwnInstance>.Operation.OP_REMOVE ? null : item, pos);
    }
}
