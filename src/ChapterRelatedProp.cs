/*
 * Unlike ChapterRelatedNetworkProp, every peer reads ChapterNum itself and destroys its own copy
 * with a plain Destroy when condition fails against targetChapter. For example, Equal with
 * targetChapter 3 keeps the prop only in chapter 3, and a missing ChapterNum counts as 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChapterRelatedProp : MonoBehaviour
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
        int currentChapter = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("ChapterNum", 0);

        if (condition == ECondition.EqualOrGreaterThan)
        {
            if (currentChapter < targetChapter)
            {
                Destroy(this.gameObject);
                return;
            }
        }
        else if (condition == ECondition.EqualOrLessThan)
        {
            if (currentChapter > targetChapter)
            {
                Destroy(this.gameObject);
                return;
            }
        }
        else if (condition == ECondition.Equal)
        {
            if (currentChapter != targetChapter)
            {
                Destroy(this.gameObject);
                return;
            }
        }
    }
}
