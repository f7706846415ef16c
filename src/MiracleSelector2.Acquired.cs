using Mirror;

/// <summary>
/// The other half of MiracleSelector2: Mirror's change callback of the acquired list. Once the
/// local player's miracle is acquired, the selector no longer offers itself to that player.
/// </summary>
public partial class MiracleSelector2
{
    private void acquired_Callback(SyncList<MiracleController>.Operation op, int index, MiracleController oldItem, MiracleController newItem)
    {
        if (newItem && newItem.isLocalPlayer)
        {
            interactable.enabled = false;
        }
    }
}
