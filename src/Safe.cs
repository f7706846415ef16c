using Mirror;
using UnityEngine;

/// <summary>
/// A merchant's safe: the stock (Inventory, the GridInventory beside it) that players trade with,
/// or steal from once the merchant is dead. connectedMerchant is the merchant who keeps it. Trade
/// begins a trade of the actor with the merchant: the actor's avatar is told on the server
/// (OnTradeBeginServerside, with the merchant's social id, empty without a merchant), and the
/// trading player's screen shows the stock (UI_InventoryViewer) to take items from. The safe's
/// stock goes into it as its floor is placed (instance ids drawn from the floor's seed).
/// GameDataLoader calls Initialize and Destroy around the game's run; no state shared by all safes
/// exists yet for them to set up.
/// </summary>
public class Safe : NetworkBehaviour, IRandomID
{
    public ItemMetadata[] stock = new ItemMetadata[0];

    [SyncVar] public UnitAI_NewBasic connectedMerchant;

    public UnitAI_NewBasic NetworkconnectedMerchant
    {
        get { return connectedMerchant; }
        set { connectedMerchant = value; }
    }

    public GridInventory Inventory => GetComponent<GridInventory>();

    public void SetRandomID(int id)
    {
        if (isServer)
        {
            Inventory.AddItemsWithGenerateInstanceID(id, stock, false);
        }
    }

    public static void Initialize()
    {
    }

    public static void Destroy()
    {
    }

    public void Trade(GameObject actor)
    {
        if (isServer && actor.TryGetComponent(out UnitAvatar avatar))
        {
            avatar.OnTradeBeginServerside?.Invoke(connectedMerchant ? connectedMerchant.socialID : "");
        }
        if (actor.TryGetComponent(out PlayerAvatar player) && player.isLocalPlayer)
        {
            UIManager.Instance.GetElement<UI_InventoryViewer>().Open(this, player);
        }
    }
}
