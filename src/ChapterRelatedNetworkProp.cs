/*
 * Removes a networked prop for everyone when the dungeon's ChapterNum does not satisfy condition
 * against targetChapter. Only the server checks and destroys it through Mirror, so clients never
 * run the check themselves.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

[RequireComponent(typeof(NetworkIdentity))]
public class ChapterRelatedNetworkProp : NetworkBehaviour
{
    public enum ECondition
    {
        EqualOrGreaterThan,
        EqualOrLessThan,
        Equal
    }

    public ECondition condition;
    public int targetChapter = 0;

    public void Start()
    {
        if (isServer == false)
            return;

        // A missing ChapterNum counts as 0, so EqualOrGreaterThan with targetChapter 2 removes the
        // prop.
        int currentChapter = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("ChapterNum", 0);

        if (condition == ECondition.EqualOrGreaterThan)
        {
            if (currentChapter < targetChapter)
            {
                NetworkServer.Destroy(this.gameObject);
                return;
            }
        }
        else if (condition == ECondition.EqualOrLessThan)
        {
            if (currentChapter > targetChapter)
            {
                NetworkServer.Destroy(this.gameObject);
                return;
            }
        }
        else if (condition == ECondition.Equal)
        {
            if (currentChapter != targetChapter)
            {
                NetworkServer.Destroy(this.gameObject);
                return;
            }
        }
    }
}
