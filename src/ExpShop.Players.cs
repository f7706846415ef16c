using Mirror;

/// <summary>
/// The other half of ExpShop: Mirror's change callback of the buyers' remaining uses. When the
/// local player's entry changes (a purchase went through), the coin drops in with its sound.
/// </summary>
public partial class ExpShop
{
    private void Players_Callback(SyncDictionary<PlayerAvatar, int>.Operation op, PlayerAvatar player, int remaining)
    {
        if (player && player.isLocalPlayer)
        {
            CreatedFx();
        }
    }
}
