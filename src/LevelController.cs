using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The player's level and experience. ExpTableByLevel[n] is the total EXP that reaches level n + 1
/// (the level is at its maximum once currentLevel reaches the table's length). Each level gained
/// (server) queues a Sephirite made from levelUpSephiritePrefab for this player; the first in
/// levelUpQueue is offered to the owner, and PlayerAvatar.SelectSephiriteReward offers the next.
/// </summary>
public class LevelController : NetworkBehaviour
{
    public static readonly int[] ExpTableByLevel = { 0, 100, 250, 450, 700, 1000, 1400, 1900, 2500, 3200, 4000, 5000, 6200, 7600, 9200, 11000, 13000, 15300, 17900, 20800 };

    [SyncVar] public int currentLevel = 1;
    [SyncVar] public int exp;
    public GameObject levelUpSephiritePrefab;
    public readonly List<Sephirite> levelUpQueue = new List<Sephirite>();

    [Server]
    public void AddExp(int amount)
    {
        exp += amount;
        while (currentLevel < ExpTableByLevel.Length && exp >= ExpTableByLevel[currentLevel])
        {
            currentLevel++;
            QueueLevelUpReward();
        }
    }

    public void QueueLevelUpReward()
    {
        if (!levelUpSephiritePrefab) return;
        GameObject instance = Instantiate(levelUpSephiritePrefab, transform.position, Quaternion.identity);
        Sephirite sephirite = instance.GetComponent<Sephirite>();
        sephirite.Initialize((int)netId * 1000 + currentLevel);
        NetworkServer.Spawn(instance, gameObject);
        levelUpQueue.Add(sephirite);
        if (levelUpQueue.Count == 1)
        {
            sephirite.GenerateItems(gameObject);
            TargetOfferReward(connectionToClient, sephirite);
        }
    }

    [TargetRpc]
    void TargetOfferReward(NetworkConnectionToClient conn, Sephirite sephirite)
    {
        GetComponent<PlayerAvatar>().AcquireSephiriteReward(sephirite, this);
    }
}
