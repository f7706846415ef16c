/*
 * Runs the boss's combat loop on each AI tick: once the boss has appeared, is idle and no dash
 * coroutine is running, it takes the next index from a shuffled list of patterns and starts it.
 * The list is refilled and reshuffled when it runs empty, so every pattern is used once per round.
 * Two coroutines chain several unit actions by waiting until the unit is Idle again. While either
 * runs, new patterns are blocked. The death is scripted in two phases: NetworktrueDiePhase is set
 * to 1 when the boss enters its deadly state, then to 2 on the true death, which either a timed
 * coroutine or a skip performs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Unit_LizardDemon))]
public class UnitAI_LizardDemon : UnitAI_BossBasic
{
    public Unit_LizardDemon unit;

    public override bool Weaved() { return true;}

    /// <summary>
    /// Must pass its Update before a pattern starts. HeadSmash resets its Ratio to 0.5 instead of
    /// leaving it.
    /// </summary>
    public Timer patternTimer = new Timer(1.5f, false, false);
    /// <summary>
    /// Indices still left in the current round. Index 1 is only added when the environment is a
    /// BossEnvironment_LizardDemon.
    /// </summary>
    public List<int> patternList = new List<int>();

    [Header("Speech")]
    public LocalizedString enter1Speech = new LocalizedString("BossSpeech_LizardDemon_Enter1");
    public LocalizedString enter2Speech = new LocalizedString("BossSpeech_LizardDemon_Enter2");
    public LocalizedString bye1Speeech = new LocalizedString("BossSpeech_LizardDemon_Die1");
    
    [Header("True Die")]
    private Coroutine dramaticDieCoroutine = null;

    [Header("Twister")]
    public int dashCount = 3;
    public float dashInterval = 0.5f;
    private Coroutine dashCoroutine = null;

    [Header("InAndOut")]
    public Timer inAndOutPatternDelayTimer = new Timer(1f, false, false);
    public float dashToCenterDistance = 5f;
    private Coroutine inAndOutCoroutine = null;
    /// <summary>
    /// Point within 3 units of the zone centre. It is chosen again each time the pattern list is
    /// refilled.
    /// </summary>
    Vector2 inAndOutTargetPosition = Vector2.zero;
    
    protected override void Start()
    {
        base.Start();
        inAndOutPatternDelayTimer.Ratio = 1;
    }

    public override void CancelAction()
    {
        base.CancelAction();
        
        // Stopping a coroutine does not run the lines after its last yield, so its field is
        // cleared here too. Otherwise the guards in OnAIUpdate_FoundEnemy would block every
        // pattern.
        if (dashCoroutine != null)
        {
            StopCoroutine(dashCoroutine);
        }
        dashCoroutine = null;
        
        if (inAndOutCoroutine != null)
        {
            StopCoroutine(inAndOutCoroutine);
        }
        inAndOutCoroutine = null;
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        
        if (!unit.IsAppeared)return;
        if (unit.currentAction != Unit_LizardDemon.EAnimation.None)return;
        if (dashCoroutine != null) return;
        if (inAndOutCoroutine != null) return;
        
        // Both timers must report ready in the same tick. The delay timer is checked first, so
        // patternTimer only advances once the delay after InAndOut has passed.
        if (inAndOutPatternDelayTimer.Update(Time.deltaTime))
        {
            if (patternTimer.Update(Time.deltaTime))
            {
                if (patternList.Count == 0)
                {
                    patternList.Add(0);
                    if (Environment && Environment is BossEnvironment_LizardDemon)
                    {
                        patternList.Add(1);
                    }
                    patternList.Add(2);
                    patternList.Add(3);
                    patternList.Add(4);
                    patternList.Add(5);
                    patternList.Shuffle();
                    inAndOutTargetPosition = Environment.BossZoneCenter + (Vector3)(UnityEngine.Random.insideUnitCircle * 3f);
                }

                var index = patternList[0];
                patternList.RemoveAt(0);
                
                switch (index)
                {
                    case 0:
                        unit.HeadSmash();
                        patternTimer.Ratio = 0.5f;
                        break;
                    case 1:
                        if (Environment)
                        {
                            var self = Environment as BossEnvironment_LizardDemon;
                            if (self != null) 
                            { 
                                var min = Environment.BossZoneBottomLeft;
                                var max = Environment.BossZoneTopRight;
                                var center = Environment.BossZoneCenter;
                                List<int> attackPatternIndexes_extra = new List<int>();
                                // In the hard phase, two hard area patterns are added, chosen by
                                // the player's quadrant relative to the zone centre. For example,
                                // a player at the top right adds 4 and 2, so the random pick is
                                // among 4, 2, 1 and 0.
                                if (hardPatternActivated)
                                {
                                    var playerPos = (Vector2)CurrentTarget.transform.position;
                                    var isTop = playerPos.y > center.y;
                                    var isRight = playerPos.x > center.x;
                                    if (isTop)
                                    {
                                        // top
                                        attackPatternIndexes_extra.Add(4);
                                    }
                                    else
                                    {
                                        // bottom   
                                        attackPatternIndexes_extra.Add(5);
                                    }

                                    if (isRight)
                                    {
                                        // right
                                        attackPatternIndexes_extra.Add(2);
                                    }
                                    else
                                    {
                                        // left
                                        attackPatternIndexes_extra.Add(3);
                                    }
                                }
                                
                                attackPatternIndexes_extra.Add(1);
                                attackPatternIndexes_extra.Add(0);

                                var attackPatternIndex = attackPatternIndexes_extra[UnityEngine.Random.Range(0, attackPatternIndexes_extra.Count)];
                                
                                List<BoxCollider2D> attackBoxes = new List<BoxCollider2D>();
                                // Indices 0 and 1 select normal patterns. Indices 2 to 5 map to
                                // areaAttackPatterns_Hard[index - 2], so a pick of 4 uses
                                // areaAttackPatterns_Hard[2].
                                if (attackPatternIndex <= 1)
                                {
                                    attackBoxes.AddRange(self.areaAttackPatterns[attackPatternIndex].GetComponentsInChildren<BoxCollider2D>());
                                }
                                else
                                {
                                    attackBoxes.AddRange(self.areaAttackPatterns_Hard[attackPatternIndex-2].GetComponentsInChildren<BoxCollider2D>());
                                }

                                // Only the two normal patterns pass a retreat direction. Hard
                                // patterns keep -1.
                                var retreatDirectionIndex = -1;
                                if (attackPatternIndex == 0)
                                {
                                    retreatDirectionIndex = 0;
                                }
                                else if (attackPatternIndex == 1)
                                {
                                    retreatDirectionIndex = 1;
                                }
                                
                                unit.Sunken(min, max, retreatDirectionIndex, attackBoxes.ToArray(), CurrentTarget);
                            }
                        }
                        break;
                    case 2: // Twister
                        dashCoroutine = StartCoroutine(DashCoroutine());
                        break;
                    case 3:
                        unit.Twister(CurrentTarget);
                        break;
                    case 4: // InAndOut
                    {
                        // A boss more than dashToCenterDistance away from the stored point dashes
                        // there first. With the default of 5, a boss 8 units away dashes, and a
                        // boss 3 units away starts InAndOut at once.
                        var startDash = ((Vector2)transform.position - inAndOutTargetPosition).magnitude > dashToCenterDistance;
                        if (startDash)
                        {
                            inAndOutCoroutine = StartCoroutine(DashToCenterCoroutine());
                            inAndOutPatternDelayTimer.Ratio = 0;
                        }
                        else
                        {
                            var min = Environment.BossZoneBottomLeft;
                            var max = Environment.BossZoneTopRight;
                            unit.InAndOut(min, max);
                            inAndOutPatternDelayTimer.Ratio = 0;
                        }
                    }
                        break;
                    default:
                        unit.BasicAttack(true);
                        break;
                }
            }
        };
    }

    /// <summary>
    /// Dashes at the target's position at that moment, once per loop. In the hard phase it dashes
    /// one extra time, so the default 3 becomes 4. Each dash waits until the unit is Idle and then
    /// for dashInterval. The loop stops early if the target is lost.
    /// </summary>
    private IEnumerator DashCoroutine()
    {
        var dash = dashCount;
        if (hardPatternActivated)
        {
            dash += 1;
        }
        for (var i = 0; i < dash; i++)
        {
            if (!CurrentTarget)break;
            unit.Dash(CurrentTarget.transform.position, hardPatternActivated, true);
            while (unit.currentAction != Unit_LizardDemon.EAnimation.None)
            {
                yield return null;
            }
            yield return new WaitForSeconds(dashInterval);
        }
        // Clearing this field lets OnAIUpdate_FoundEnemy pick patterns again.
        dashCoroutine = null;
    }

    /// <summary>
    /// Dashes to the stored point without the hard flag, waits until the unit is Idle, pauses 0.25
    /// seconds, and then starts InAndOut over the whole boss zone.
    /// </summary>
    private IEnumerator DashToCenterCoroutine()
    {
        unit.Dash(inAndOutTargetPosition, false, false);
        
        while (unit.currentAction != Unit_LizardDemon.EAnimation.None)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.25f);
        var min = Environment.BossZoneBottomLeft;
        var max = Environment.BossZoneTopRight;
        unit.InAndOut(min, max);
        inAndOutCoroutine = null;
    }
    
    public override void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        base.ActivateDramaticDie(environment, beginDramaticDie, endDramaticDie);
        unit.ReadyAppear();
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
        unit.NetworktrueDiePhase = 1;
        unit.SetDeadlyState();
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        // The coroutine runs on the environment, so SkipDramaticDie must stop it through that same
        // object. Unity only stops a coroutine on the MonoBehaviour that started it.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }

    /// <summary>
    /// Waits 1.25 seconds, moves to phase 2 and dies truly, then waits 1.2 seconds before reporting
    /// that the dramatic death is complete.
    /// </summary>
    private IEnumerator DramaticDieCoroutine()
    {
        var delay1 = new WaitForSeconds(1.25f);
        var delay2 = new WaitForSeconds(1.2f);
        
        yield return delay1;

        unit.NetworktrueDiePhase = 2;

        DieTruly();

        yield return delay2;
        
        DramaticDieCompleted();

        dramaticDieCoroutine = null;
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();

        // Stopping the coroutine first keeps DieTruly and DramaticDieCompleted from running a
        // second time when its timed steps are reached.
        if (dramaticDieCoroutine != null)
        {
            Environment.StopCoroutine(dramaticDieCoroutine);
        }

        dramaticDieCoroutine = null;
        
        unit.NetworktrueDiePhase = 2;

        DestroyCurrentSpeechBubble();
        
        DramaticDieCompleted();
        DieTruly();
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        base.SkipEnterAction(challenger);
        unit.SkipAppear();
    }

    /// <summary>
    /// Waits 0.5 seconds, makes the unit appear facing the challenger, and then polls until
    /// IsAppeared is true. A final one-second pause follows before the entry ends.
    /// </summary>
    public override System.Collections.IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(0.5f);
        unit.Appear();
        unit.Aim(challenger.transform.position);
        yield return new WaitForSeconds(0.2f);
        while (unit.IsAppeared == false) yield return null;
        yield return new WaitForSeconds(1f);
    }
}
