using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// A reward crystal dropped for one player (bosses, spawners, level-ups). Initialize seeds it;
/// GenerateItems draws rewardCount different items that may be rewards from the item database with that seed (so every
/// peer draws the same ones), each with a new instance id, and rotation is the seeded rotation a
/// stone tablet reward is placed with. The player picks one (PlayerAvatar.SelectSephiriteReward),
/// and AcquireAndDestroy removes the crystal. OpenRewards offers a crystal on the ground to the
/// player who uses it.
/// </summary>
public class Sephirite : NetworkBehaviour
{
    public int rewardCount = 3;
    [SyncVar] public int randomID;
    public int rotation;

    public readonly List<SephiriteRewardMetadata> Rewards = new List<SephiriteRewardMetadata>();

    public void Initialize(int randomID)
    {
        this.randomID = randomID;
    }

    public void GenerateItems(GameObject owner)
    {
        System.Random random = new System.Random(randomID);
        List<int> pool = ItemDatabase.GetAllItemID().Where(id => !ItemDatabase.FindItemById(id).cannotBeReward).ToList();
        Rewards.Clear();
        while (Rewards.Count < rewardCount && pool.Count > 0)
        {
            int pick = random.Next(pool.Count);
            Rewards.Add(new SephiriteRewardMetadata(pool[pick], ItemDatabase.GenerateInstanceID(random)));
            pool.RemoveAt(pick);
        }
        rotation = random.Next(4);
    }

    /// <summary>A player takes the crystal on the ground: its rewards are drawn for them and offered.</summary>
    public void OpenRewards(GameObject actor)
    {
        if (actor.TryGetComponent(out PlayerAvatar player))
        {
            if (Rewards.Count == 0) GenerateItems(actor);
            player.AcquireSephiriteReward(this);
        }
    }

    public void AcquireAndDestroy()
    {
        if (isServer) NetworkServer.Destroy(gameObject);
        else Destroy(gameObject);
    }
}
