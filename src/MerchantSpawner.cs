/*
 * Once its random ID is assigned, the server decides whether a merchant appears at this spot or an
 * empty mat is shown instead. The choice depends on a RedMerchant count in the dungeon
 * environment. The mat flag is synced, so every client builds the mat through the hook.
 */
using Mirror;
using UnityEngine;

public class MerchantSpawner : NetworkBehaviour, IRandomID
{
    public SocialAvatarSpawer spawner;

    [Header("Empty Mat")]
    public GameObject emptyMatPrefab;
    GameObject emptyMatObject;

    [SyncVar(hook = nameof(HookEmptyMatSpawned))]
    public bool emptyMatSpawned = false;
    public bool NetworkemptyMatSpawned { get => emptyMatSpawned; set { bool old = emptyMatSpawned; emptyMatSpawned = value; if (old != value) HookEmptyMatSpawned(old, value); } }

    public int RandomID { get; private set; }

    void HookEmptyMatSpawned(bool oldValue, bool newValue)
    {
        // Any earlier mat is destroyed first, so toggling the flag never leaves two mats.
        if (emptyMatObject)
        {
            Destroy(emptyMatObject);
            emptyMatObject = null;
        }

        if (newValue == true)
        {
            emptyMatObject = Instantiate(emptyMatPrefab);
            emptyMatObject.transform.SetParent(this.transform);
            emptyMatObject.transform.position = spawner.transform.position;
        }        
    }

    public void SetRandomID(int id)
    {
        RandomID = id;

        if (isServer)
        {
            if (DungeonManager.Instance && DungeonManager.Instance.dungeonEnvironment.TryGetValue("RedMerchant", out int count) && count > 0)
            {
                NetworkemptyMatSpawned = true;
            }
            else
            {
                spawner.ManualSpawn();
            }            
        }
    }
}
