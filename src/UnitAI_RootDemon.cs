/*
 * Drives the root-demon boss while an enemy is found. Each pattern tick draws one root index from
 * a shuffled deck, so every root pattern plays once before any repeats. Between ticks, an
 * eye-opened root with a player inside its close radius can fire a close-range attack on its own
 * timer. A pattern attack that starts resets both close-attack timers, so the two kinds rarely
 * land together. Death activation scales freshly created roots by the spawner's bonuses, and the
 * entry and death sequences run as timed coroutines that step the unit's root phases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Unit_RootDemon))]
public class UnitAI_RootDemon : UnitAI_BossBasic
{
    /// <summary>
    /// Never assigned in this class, yet SetHpBar and every update read it, so it must be set
    /// before the AI runs.
    /// </summary>
    public Unit_RootDemon unit;

    #region public Timers & Vars
    public Timer patternTimer = new Timer(2.5f);
    /// <summary>
    /// Root indices still to play this round. When it is empty it is refilled with 0 to
    /// CurPartRootCount-1 and shuffled; for example, three roots give a deck of 0, 1 and 2.
    /// </summary>
    public List<int> partRootPatternList = new List<int>();
    /// <summary>
    /// -1 matches no index, so the first pick is never rerolled.
    /// </summary>
    private int prevPatternIndex = -1;
    /// <summary>
    /// Close-range attack interval. The _Hard timer replaces it once HardPatternActivated is set,
    /// firing every 2 s instead of 4 s.
    /// </summary>
    public Timer tooCloserTargetAttackTimer = new Timer(4f);
    public Timer tooCloserTargetAttackTimer_Hard = new Timer(2f);
    #endregion

    #region True Die
    [Header("True Die")]
    private Coroutine dramaticDieCoroutine;
    #endregion

    #region HpBar
    private UI_RootDemonBossHPBar rootDemonHPBar;
    #endregion

    public override void SetHpBar(UI_BossHPBar hpBar)
    {
        base.SetHpBar(hpBar);
        // The bar passed in must be a UI_RootDemonBossHPBar for SetRootParts to be reached; it
        // receives the current root list for display.
        rootDemonHPBar = hpBar as UI_RootDemonBossHPBar;
        rootDemonHPBar.SetRootParts(unit.roots.ToArray());
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        if (patternTimer.Update(Time.deltaTime))
        {
            if (partRootPatternList.Count == 0)
            {
                int rootCount = unit.CurPartRootCount;
                for (int i = 0; i < rootCount; i++)  partRootPatternList.Add(i);
                partRootPatternList.Shuffle();
            }
            int pattern = partRootPatternList[0];
            // do not repeat the previous pattern
            while (prevPatternIndex == pattern && partRootPatternList.Count > 1)
            {
                partRootPatternList.Shuffle();
                pattern = partRootPatternList[0];
            }
            // The pick leaves the deck only after the repeat check, so a reshuffle can still land
            // on any remaining index.
            partRootPatternList.RemoveAt(0);
            // The close-attack timers restart only when Attack reports that the pattern started.
            if (unit.Attack(pattern, CurrentTarget))
            {
                tooCloserTargetAttackTimer.Ratio = 0f;
                tooCloserTargetAttackTimer_Hard.Ratio = 0f;
            }
            // Recorded even when Attack returned false, so that index is still avoided on the next
            // tick.
            prevPatternIndex = pattern;
        }

        var list_EyeOpenedRoots = unit.EyeopenedRoots;
        List<Unit_RootDemonPart> targetPlayerProxyRoots = new List<Unit_RootDemonPart>();
        if (list_EyeOpenedRoots.Count > 0)
        {
            // if one of eyeopened roots is already started attack, do not try
            foreach (var p in list_EyeOpenedRoots)
                if (p.IsStartTooCloserToTargetAttack) 
                    return;
            // find player targetted roots from eyeopened roots
            foreach(PlayerSpawner plr in PlayerSpawner.MultiplayerList)
            {
                foreach(var p in list_EyeOpenedRoots)
                {
                    // A root already in the list is skipped, so each root appears once even when
                    // several players stand inside its radius.
                    if (targetPlayerProxyRoots.Contains(p)) continue;
                    // Compares squared distances to avoid a square root. With radius 3, a player
                    // 2.5 away gives 6.25 < 9 and counts.
                    if ((plr.transform.position - p.transform.position).sqrMagnitude <
                        p.tooCloserToTargetRadius * p.tooCloserToTargetRadius)
                    {
                        // player is targetted by p
                        targetPlayerProxyRoots.Add(p);
                        // After the first matching root, the player stops checking the other
                        // roots, so each player adds at most one root to the list.
                        break;  // allows one root to target more than one players
                    }
                }
            }
            // do attack : closer attack
            if (targetPlayerProxyRoots.Count > 0)
            {
                var timer = unit.HardPatternActivated ? tooCloserTargetAttackTimer_Hard : tooCloserTargetAttackTimer;
                // The timer only advances on frames where some root has a player close, so time
                // spent with no player in range does not count toward the interval.
                if (timer.Update(Time.deltaTime))
                {
                    // Shuffling and taking index 0 picks one targeting root at random for the
                    // attack.
                    targetPlayerProxyRoots.Shuffle();
                    targetPlayerProxyRoots[0].ToCloserAttack();
                }
            }
        }
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
    }

    public override void ActivateDramaticDie(BossEnvironment environment, System.Action beginDramaticDie, System.Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);

        var spawner = environment.GetComponent<BossSpawner>();
        if (spawner)
        {
            if (spawner.bossPreventAreaEnabled)
            {
                // The prevent area is relative to the spawner: its left-bottom and right-top
                // corners are offsets from the spawner's position.
                var start = (Vector2)spawner.transform.position + spawner.playerPreventArea_lb;
                var end = (Vector2)spawner.transform.position + spawner.playerPreventArea_rt;
                unit.SetSummonPreventArea(start, end);
            }

            // Stat delta calculations
            var hpBonusPercent = spawner.hpBonusPercent;
            var damageBonusPercent = spawner.damageBonusPercent;
            var defense = spawner.additionalDefense;
            // Apply stat bonus
            foreach (var root in unit.CreateRoot())
            {
                // hpBonusPercent scales the root's base maxHp rather than adding to it: 150 gives
                // 1.5 times maxHp, 100 keeps it, and 0 gives zero.
                root.NetworkmaxHp = root.maxHp * (hpBonusPercent / 100f);
                // Heals to full so each root starts at its new maximum.
                root.HealPercent(100f, true);
                root.AddCustomStat(ECustomStat.DamageReduction, defense);
                root.AddCustomStat(ECustomStat.AllDamageBonus, (int)damageBonusPercent);

                // Apply boss effects (hard mode only)
                if (spawner.parentBossHard != null)
                {
                    foreach(string effect in spawner.parentBossHard.effects)
                    {
                        // An effect that fails to be created or applied is dropped silently, and
                        // the loop moves on to the next effect and root.
                        try
                        {
                            var status = StatusDatabase.CreateStatusEntity(effect);
                            status.SetTarget(root);
                            status.ApplyStatus(true);
                        }
                        catch(System.Exception)
                        {
                        }
                    }
                }
            }
        }
        // Starting the pattern timer at ratio 0.75 brings the first pattern sooner than a full 2.5
        // s wait.
        patternTimer.Ratio = 0.75f;
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);
        unit.SkipAppear();
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(0.5f);
        unit.Appear();
        unit.Aim(challenger.transform.position);

        yield return new WaitForSeconds(0.2f);

        while (!unit.IsAppeared) yield return null;

        yield return new WaitForSeconds(1.0f);

        // The root eyes are set up only after the appear has finished and a further second has
        // passed.
        unit.SetUpRootEye();
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // Runs on the environment's coroutine host rather than this component. The handle is kept
        // so that SkipDramaticDie can stop it.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        // Stopping the coroutine first keeps it from repeating phase 2, DieTruly and
        // DramaticDieCompleted after the skip has already run them.
        if (dramaticDieCoroutine != null) Environment.StopCoroutine(dramaticDieCoroutine);
        dramaticDieCoroutine = null;

        unit.SetRootDiePhase(2);
        DestroyCurrentSpeechBubble();
        DramaticDieCompleted();
        DieTruly();
    }

    #region CoroutineBodies

    /// <summary>
    /// Phase 1 lasts 1.25 s, then phase 2 starts with the true death, and 2.5 s later completion is
    /// reported. The handle is cleared at the end so a later skip has nothing to stop.
    /// </summary>
    private IEnumerator DramaticDieCoroutine()
    {
        unit.SetRootDiePhase(1);

        yield return new WaitForSeconds(1.25f);

        unit.SetRootDiePhase(2);
        DieTruly();

        yield return new WaitForSeconds(2.5f);

        DramaticDieCompleted();

        dramaticDieCoroutine = null;
    }

    #endregion
}
