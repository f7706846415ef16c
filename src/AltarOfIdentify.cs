using Mirror;

/// <summary>
/// The altar where items are identified; a GridInventory keeps the altar it is bound to
/// (BindedAltarOfIdentify).
/// </summary>
public class AltarOfIdentify : NetworkBehaviour
{
}
