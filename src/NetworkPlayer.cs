/// <summary>
/// The local player's network object (Self): its PlayerSpawner, null while none has spawned.
/// </summary>
public static class NetworkPlayer
{
    public static PlayerSpawner Self => PlayerSpawner.MultiplayerList.Find(player => player && player.isLocalPlayer);
}
