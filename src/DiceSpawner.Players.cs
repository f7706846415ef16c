using Mirror;

/// <summary>
/// The other half of DiceSpawner: Mirror's change callback of the players who took their dice.
/// Once the local player has taken theirs, the spawner no longer offers itself to that player.
/// </summary>
public partial class DiceSpawner
{
    private void Players_Callback(SyncList<PlayerAvatar>.Operation op, int index, PlayerAvatar oldItem, PlayerAvatar newItem)
    {
        if (newItem && newItem.isLocalPlayer)
        {
            interactable.enabled = false;
        }
    }
}
