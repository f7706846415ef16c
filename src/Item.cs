using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// An item lying on the ground (the "LootableItem" prefab): the instance id, entity id and
/// quantity it carries, and whether it is bound to a player (spawned under that player's
/// spawner). Every live one is listed so that an item instance can be taken out of the world.
/// PickUp (its Interactable's listener) takes it into a free cell of the player's inventory.
/// </summary>
public class Item : NetworkBehaviour
{
    private static readonly List<Item> liveItems = new List<Item>();

    [SyncVar] public int instanceID = -1;
    [SyncVar] public int entityID = -1;
    [SyncVar] public sbyte quantity;
    [SyncVar] public bool isBound;

    public void Initialize(int instanceID, int entityID, sbyte quantity)
    {
        this.instanceID = instanceID;
        this.entityID = entityID;
        this.quantity = quantity;
    }

    /// <summary>Destroys every item on the ground that carries this instance id.</summary>
    public static void DestroyItemInstance(int instanceID)
    {
        foreach (Item item in liveItems.ToArray())
        {
            if (item && item.instanceID == instanceID)
            {
                NetworkServer.Destroy(item.gameObject);
            }
        }
    }

    /// <summary>
    /// The player takes the item into a free cell of their inventory (a bound item only its own
    /// player); refused, the item left lying, when the inventory has no room for it.
    /// </summary>
    public void PickUp(GameObject actor)
    {
        if (!actor.TryGetComponent(out PlayerAvatar player) || isBound && connectionToClient != player.connectionToClient)
        {
            return;
        }
        ItemAdditionCheckResult result = player.Inventory.CanAddItem(ItemDatabase.FindItemById(entityID), quantity);
        if (result == ItemAdditionCheckResult.Success || result == ItemAdditionCheckResult.Success_Stack)
        {
            player.Inventory.AddItem(new ItemMetadata(instanceID, entityID, quantity));
            NetworkServer.Destroy(gameObject);
        }
    }

    private void Awake()
    {
        liveItems.Add(this);
    }

    private void OnDestroy()
    {
        liveItems.Remove(this);
    }
}
