/*
 * Reads the HardMode data file once through DatabaseFile: Initialize fills shards by id and
 * rewards sorted by required points, lookups read those collections, and Destroy empties them.
 * Count sums both collections.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// Hard-mode shards by key and clear rewards by guid, read from Resources/Data/HardMode.xml.
/// </summary>
public static class HardModeDatebase
{
    private static readonly Dictionary<string, HardModeShardEntity> shards = new Dictionary<string, HardModeShardEntity>();
    private static readonly List<HardModeRewardEntity> rewards = new List<HardModeRewardEntity>();

    public static int Count => shards.Count + rewards.Count;

    public static void Initialize()
    {
        XElement root = DatabaseFile.Load("HardMode");
        foreach (XElement e in root.Elements("Shard"))
        {
            HardModeShardEntity shard = DatabaseFile.Create<HardModeShardEntity>(e);
            shard.id = (string)e.Attribute("id");
            // Each listed step must be an integer; int.Parse throws on any other text.
            shard.stepIncreasePerLevel = DatabaseFile.List(e, "steps").Select(int.Parse).ToArray();
            // A later shard with the same id replaces the earlier one.
            shards[shard.id] = shard;
        }
        foreach (XElement e in root.Elements("Reward"))
        {
            HardModeRewardEntity reward = DatabaseFile.Create<HardModeRewardEntity>(e);
            reward.guid = (string)e.Attribute("guid");
            // requiredPoint has no default; casting a missing attribute throws.
            reward.requiredPoint = (int)e.Attribute("requiredPoint");
            // A missing clearTargetType counts as 1, a missing passive point as 0.
            reward.clearTargetType = (int?)e.Attribute("clearTargetType") ?? 1;
            reward.rewardPassivePoint = (int?)e.Attribute("rewardPassivePoint") ?? 0;
            rewards.Add(reward);
        }
        // The sort keeps FindRewardUntilStage lowest first: points 20, 5, 10 become 5, 10, 20, and
        // point 12 yields 5, 10.
        rewards.Sort((a, b) => a.requiredPoint.CompareTo(b.requiredPoint));
    }

    public static void Destroy()
    {
        shards.Clear();
        rewards.Clear();
    }

    public static HardModeShardEntity Find(string key)
    {
        // An unknown key gives null.
        return shards.GetValueOrDefault(key);
    }

    public static HardModeRewardEntity FindRewardByGuid(string guid)
    {
        return rewards.Find(reward => reward.guid == guid);
    }

    /// <summary>
    /// A new list of the rewards whose required points are at most point, lowest first.
    /// </summary>
    public static List<HardModeRewardEntity> FindRewardUntilStage(int point)
    {
        return rewards.Where(reward => reward.requiredPoint <= point).ToList();
    }
}
