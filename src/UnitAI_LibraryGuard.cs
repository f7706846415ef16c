/*
 * Drives a boss whose unit reports a current state. When that state is None the boss stands still,
 * and every 2 seconds of idle time it draws one attack pattern from a queue without putting it
 * back, refilling all six when empty. During a pattern it moves toward the target only in the
 * chakram state. A separate 12 second timer triggers the ordered explosion while
 * hardPatternActivated is true. Death runs in phases: trueDiePhase 1 on the deadly state, then 2
 * right before DieTruly.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public class UnitAI_LibraryGuard : UnitAI_BossBasic
{
    private Unit_LibraryGuard unit;

    public Timer patternQueueTimer = new Timer(2f);
    private List<int> patternQueue = new();

    public Timer orderedExplosionTimer = new Timer(12f);
    private BossEnvironment_LibraryGuard environment;

    private Coroutine dramaticDieCoroutine;
    #region 라이프 사이클
    protected override void Awake()
    {
        base.Awake();
        unit = GetComponent<Unit_LibraryGuard>();

        // The first cycle holds only patterns 0, 1 and 4; laser, jump attack and fire ball join at
        // the first refill below.
        if (patternQueue.Count == 0)
        {
            patternQueue.Add(0);
            patternQueue.Add(1);
            patternQueue.Add(4);
        }
    }
    #endregion

    #region AI 업데이트
    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // 위치지정 폭발 공격
        if (orderedExplosionTimer.Update(Time.deltaTime))
        {
            // The explosion needs the boss zone corners, so it is skipped without an environment
            // and while the zigzag pattern runs.
            if ((unit.currentState != Unit_LibraryGuard.EState.ZigzagBullet) && (Environment))
            {
                if(hardPatternActivated == true)
                unit.PatternOrderedExplosion(Environment.BossZoneBottomLeft, Environment.BossZoneTopRight);
            }
        }

        // 경직이면 이동 및 행동 X
        if (unit.currentState != Unit_LibraryGuard.EState.Idle)
        {
            // 채캄 이동
            if (unit.currentState == Unit_LibraryGuard.EState.Chakram)
            {
                unit.Move(CurrentTarget.transform.position - transform.position);
            }
            else
            {
                unit.Stop();
            }

            return;
        }
        unit.Stop();

        // This sits after the early return, so the 2 second interval counts only frames in which
        // no pattern is running.
        if (patternQueueTimer.Update(Time.deltaTime))
        {
            if (patternQueue.Count == 0)
            {
                patternQueue.Add(0);
                patternQueue.Add(1);
                patternQueue.Add(2);
                patternQueue.Add(3);
                patternQueue.Add(4);
                patternQueue.Add(5);
            }
            UnitAvatar CurrentTarget = this.CurrentTarget;

            // Drawing and removing a random entry runs each pattern once per cycle; with [0, 1, 4]
            // and index 1, pattern 1 runs and [0, 4] remains.
            int index = Random.Range(0, patternQueue.Count);
            int pickedPatternIndex = patternQueue[index];
            patternQueue.RemoveAt(index);
            

            // 제단 보스방이 아닌 경우 기본 패턴만 발동됨.
            BossEnvironment_LibraryGuard environment = null;
            if (Environment != null)
            {
                environment = Environment as BossEnvironment_LibraryGuard;
            }
            
            switch (pickedPatternIndex)
            {
                // 스핀 대쉬
                case 1:
                    Vector2 pos;
                    // Picks one of four diagonal quadrants, each axis between 0.7 and 1 in size;
                    // quadrant 2, for instance, gives something like (-0.8, -0.9), pointing down-left.
                    int quadrant = Random.Range(0, 4);
                    switch (quadrant)
                    {
                        case 0: pos = new Vector2(Random.Range(0.7f, 1f), Random.Range(0.7f, 1f)); break;
                        case 1: pos = new Vector2(Random.Range(-1f, -0.7f), Random.Range(0.7f, 1f)); break;
                        case 2: pos = new Vector2(Random.Range(-1f, -0.7f), Random.Range(-1f, -0.7f)); break;
                        default: pos = new Vector2(Random.Range(0.7f, 1f), Random.Range(-1f, -0.7f)); break;
                    }
                    unit.PatternSpinDash(pos, CurrentTarget);
                    break;
                // 레이저
                case 2:
                    // The position passed is a random point within 3 units of the boss zone
                    // center, or the boss's own position when there is no environment.
                    if(Environment)
                    unit.PatternLaser(CurrentTarget, (Vector2)Environment.BossZoneCenter + Random.insideUnitCircle * 3f);
                    else
                    unit.PatternLaser(CurrentTarget, transform.position);
                    break;
                // 점프어택
                case 3:
                    unit.PatternJumpAttack(3, CurrentTarget);
                    break;
                // 채캄
                case 4:
                    Vector2 randomPos = transform.position;
                    // Tries up to 100 points exactly 3 units from the target and keeps the first
                    // where a 2.5 by 2 box overlaps no collider; if every try fails, the last
                    // point is used.
                    for (int i = 0; i < 100; i++)
                    {
                        randomPos = CurrentTarget.transform.position + (Vector3)(Random.insideUnitCircle.normalized) * 3f;

                        var hit = Physics2D.OverlapBox(randomPos, new Vector2(2.5f,2f),0f);
                        if(hit == null)
                        {
                            break;
                        }
                    }
                    unit.PatternChakram(randomPos);
                    break;
                // 화염구
                case 5:
                    unit.PatternFireBall(CurrentTarget.transform.position);
                    break;
                // Pattern 0 lands here: the zigzag needs the boss room's left and right anchors,
                // so elsewhere it falls back to a fire ball at the target.
                default:
                    // 지그재그 탄막은 제단 보스방이 아니면 화염구로 대체됨
                    if (environment)
                    {
                        unit.PatternZigzagBullet(environment.zigzagLeft, environment.zigzagRight);
                    }
                    else
                    {
                        unit.PatternFireBall(CurrentTarget.transform.position);
                    }
                    break;
            }
        }
    }

    #endregion
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        yield return new WaitForSeconds(1.5f);
        yield break;
    }
    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
        unit.NetworktrueDiePhase = 1;
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        // The coroutine runs on the environment's MonoBehaviour, or on this one when there is no
        // environment, so SkipDramaticDie must stop it through that same object.
        dramaticDieCoroutine = Environment ? Environment.StartCoroutine(DramaticDieCoroutine()) : StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();
        if (dramaticDieCoroutine != null)
        {
            if (Environment)
                Environment.StopCoroutine(dramaticDieCoroutine);
            else
                StopCoroutine(dramaticDieCoroutine);
        }
        dramaticDieCoroutine = null;
        // Skipping sets the final phase at once and calls DramaticDieCompleted before DieTruly,
        // the reverse of the coroutine's order.
        unit.NetworktrueDiePhase = 2;
        DramaticDieCompleted();
        DieTruly();
    }

    private IEnumerator DramaticDieCoroutine()
    {
        // 3 seconds pass before phase 2 and the real death, then 1.2 more before the sequence is
        // marked complete.
        yield return new WaitForSeconds(3f);

        unit.NetworktrueDiePhase = 2;
        DieTruly();

        yield return new WaitForSeconds(1.2f);
        DramaticDieCompleted();
        dramaticDieCoroutine = null;
        yield break;
    }
}
