/*
 * Fires the simple boss's five bullet patterns, one every 3 s, while it is idle with an enemy
 * found. Patterns are drawn at random without replacement from a list that is refilled when empty,
 * so all five run once before any repeats.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitAI_SimpleBoss : UnitAI_BossBasic
{
    public Unit_SimpleBoss simpleBoss;

    #region public Timers & Vars
    public Timer tryAttackTimer = new Timer(3f);
    private List<int> patternList = new List<int>();
   
    #endregion

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        DieTruly();
        DramaticDieCompleted();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (simpleBoss.state == ESimpleBossState.Idle)
        {
            if (tryAttackTimer.Update(Time.deltaTime))
            {
                if (patternList.Count == 0)
                {
                    patternList.Add(4); // 4 : Tetris Pattern
                    patternList.Add(3); // 3 : 8 Ways
                    patternList.Add(2);
                    patternList.Add(1); // 1 : Fold Sturdy
                    patternList.Add(0); // 0 : Mini Bullet
                }
                // Range with int arguments excludes the upper bound, so the index always falls
                // inside the list.
                int index = UnityEngine.Random.Range(0, patternList.Count);
                int curPattern = patternList[index];
                patternList.RemoveAt(index);

                // Pattern 4 needs the fire points of a BossEnvironment_SimpleBoss; in any other
                // environment the tick passes with no shot.
                if (curPattern == 4)
                {
                    var simpleBossEnv = Environment as BossEnvironment_SimpleBoss;
                    
                    if (simpleBossEnv != null)
                    {
                        simpleBoss.FireTetrisBullet(simpleBossEnv.fireStartPoints);
                    }
                }
                else if (curPattern == 3)
                {
                    // Patterns 3, 2 and 1 differ only in their FireMultibullet arguments: 4 and 1,
                    // 10 and 0.5, then 100 and 0.02.
                    simpleBoss.FireMultibullet(4, 1f);
                }
                else if (curPattern == 2)
                {
                    simpleBoss.FireMultibullet(10, 0.5f);
                }
                else if (curPattern ==1)
                {
                    simpleBoss.FireMultibullet(100, 0.02f);
                }
                else
                {
                    simpleBoss.Firebullet();
                }
            }
        }
    }
}
