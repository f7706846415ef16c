/*
 * Drives the elite boss once it has a target. Each AI tick scales three attack timers by the
 * avatar's attack-speed bonus. It then chooses to approach, retreat or hold, using separate start
 * and stop distances for the attack and idle phases. A missile, a bomb robot or a swing fires when
 * its timer's Check passes within range, and the avatar then moves or stops. On entry the boss
 * shows its speech lines in turn; on death it speaks, dies at once and, on the server only, spawns
 * a networked key after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnitAI_MoleElite : UnitAI_BossBasic
{
    /// <summary>
    /// When set, the server spawns keyPrefab at the boss's position 1.2 s after death.
    /// </summary>
    [Header("Boss Event : Create Key")]
    public bool createKeyEventActivated;
    public GameObject keyPrefab;

    private Unit_MoleElite moleElite;

    [Header("Enter Speech")]
    public LocalizedString[] enterSpeech = new LocalizedString[]
    {
        new LocalizedString("BossSpeech_MoleElite_Enter_0"),
        new LocalizedString("BossSpeech_MoleElite_Enter_1")
    };
    public LocalizedString dieSpeech = new LocalizedString("BossSpeech_MoleElite_Die");
    
    /// <summary>
    /// The timers advance only while neither the missile nor the robot bomb timer passes Check, so
    /// once either ranged attack is due, all three freeze until it fires within
    /// tryRangeAttackRange.
    /// </summary>
    public Timer tryAttackTimer = new Timer(3.0f);
    public Timer tryMissileAttackTimer = new Timer(5.0f);
    public Timer tryRobotBombAttackTimer = new Timer(4.0f);
    
    public List<int> patternList = new List<int>();
    public float tryRangeAttackRange = 5f;
    
    private EApproachMovementType currentMovementType;

    [Header("Distance")]
    public bool gizmosDrawForAttack;
    /// <summary>
    /// Each NoneTo value is the distance that starts a movement and each ToNone value the distance
    /// that ends it; the gap keeps the state from flipping every tick. Idle example: at 5 units the
    /// boss holds, at 7 it starts closing and keeps closing until 4 or less.
    /// </summary>
    public float distanceNoneToFartherForIdle = 0.66f;
    public float distanceFartherToNoneForIdle = 2.2f;
    public float distanceNoneToCloserForIdle = 6f;
    public float distanceCloserToNoneForIdle = 4f;
    public float distanceNoneToFartherForAttack = 0.1f;
    public float distanceFartherToNoneForAttack = 1.5f;
    public float distanceNoneToCloserForAttack = 2f;
    public float distanceCloserToNoneForAttack = 2f;

    protected override void Awake()
    {
        base.Awake();
        moleElite = GetComponent<Unit_MoleElite>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        // While moleElite reports IsAttacking, timers, movement decisions and the avatar's motion
        // are all left untouched.
        if (moleElite.IsAttacking)
        {
            return;
        }

        // A bonus of 50 gives 1.5, so timers fill half again as fast; a bonus of 0 keeps them at
        // real time.
        var attackSpeedRatio = (100f + (float)Avatar.GetBonusAttackSpeed()) / 100f;
        // 타이머
        if (!tryMissileAttackTimer.Check() && !tryRobotBombAttackTimer.Check())
        {
            tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedRatio);
            tryMissileAttackTimer.AddTimer(Time.deltaTime * attackSpeedRatio);
            tryRobotBombAttackTimer.AddTimer(Time.deltaTime * attackSpeedRatio);
        }
        // The length of this offset drives every threshold below, and its direction drives the
        // movement.
        Vector2 diff = CurrentTarget.transform.position - transform.position;
        var distance = diff.magnitude;
        var rangeAttackDue = tryMissileAttackTimer.Check() || tryRobotBombAttackTimer.Check();
        
        // 목표 판단
        if (currentMovementType == EApproachMovementType.None)
        {
            // 일반 경계
            if (tryAttackTimer.Check())
            {
                // 공격 전, 이동개시 판단 거리 체크
                if (distance < distanceNoneToFartherForAttack)
                {
                    // With the swing due, the boss retreats only when under 0.1 units from the
                    // target and otherwise always approaches.
                    currentMovementType = EApproachMovementType.Farther;
                }
                else
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
            else
            {
                // 공격 후, 이동개시 판단 거리 체크
                if (distance < distanceNoneToFartherForIdle)
                {
                    // Between attacks the boss keeps a band of 0.66 to 6 units and moves only when
                    // it leaves that band.
                    currentMovementType = EApproachMovementType.Farther;
                } else if (distance > distanceNoneToCloserForIdle || (rangeAttackDue && distance >= tryRangeAttackRange))
                {
                    currentMovementType = EApproachMovementType.Closer;
                }
            }
        }
        else if (currentMovementType == EApproachMovementType.Closer)
        {
            // 가까이 가려고 판단 시, 이동종료 판단 거리 체크
            if (tryAttackTimer.Check())
            {
                // Approach in the attack phase ends at 2 units, the same value the swing below
                // needs.
                if (distance <= distanceCloserToNoneForAttack)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else
            {
                if (distance <= distanceCloserToNoneForIdle && !(rangeAttackDue && distance >= tryRangeAttackRange))
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }
        else if (currentMovementType == EApproachMovementType.Farther)
        {
            // 멀리 가려고 판단 시, 이동종료 판단 거리 체크
            if (tryAttackTimer.Check())
            {
                // Retreat in the attack phase ends at 1.5 units, after which the next tick in None
                // turns it back into an approach.
                if (distance >= distanceFartherToNoneForAttack)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
            else
            {
                if (distance >= distanceFartherToNoneForIdle)
                {
                    currentMovementType = EApproachMovementType.None;
                }
            }
        }

        // Missile, robot bomb and swing are checked in turn, so more than one can go off on the
        // same tick; each resets its own timer and sets None so the avatar stops this tick.
        if (tryMissileAttackTimer.Check() && distance < tryRangeAttackRange)
        {
            moleElite.CallMissile();
            tryMissileAttackTimer.Ratio = 0;
            currentMovementType = EApproachMovementType.None;
        }

        if (tryRobotBombAttackTimer.Check() && distance < tryRangeAttackRange)
        {
            // 미끼 로봇
            moleElite.CallRobotBomb();
            tryRobotBombAttackTimer.Ratio = 0;
            currentMovementType = EApproachMovementType.None;
        }
        
        if (tryAttackTimer.Check() && distance < distanceCloserToNoneForAttack)
        {
            moleElite.SwingAttack();
            tryAttackTimer.Ratio = 0;
            // 공격 시 이동정지
            currentMovementType = EApproachMovementType.None;
        }

        // 완료된 판단에 맞춰서 행동
        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;
            case EApproachMovementType.Farther:
                Avatar.Move(-diff);
                break;
            case EApproachMovementType.Closer:
                // Within 0.5 units of the current path node the boss steps to the next node and
                // does not move this tick; with no path it heads straight at the target.
                if (IsPathAvailable)
                {
                    Vector2 pathDistance = CurrentPathNode - transform.position;
                    if (pathDistance.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(pathDistance);
                    }
                }
                else
                {
                    Avatar.Move(diff);
                }
                break;
        }
    }
    
    // 초기 연출 코루틴
    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType)
    {
        // After 1 s each entry line shows in order, held at least 0.33 s and until IsSpeaking
        // turns false, with a 0.2 s pause after the last.
        yield return new WaitForSeconds(1.0f);
        foreach (var s in enterSpeech)
        {
            CreateSpeechBubble(s.key);
            yield return new WaitForSeconds(0.33f);
            while (IsSpeaking())
            {
                yield return null;
            }
        }
        yield return new WaitForSeconds(0.2f);
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();
        // The dramatic death is marked complete straight after the base call.
        DramaticDieCompleted();
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);
        CreateSpeechBubble(dieSpeech.key);
        // The die line is shown before DieTruly; the key spawn is limited to the server because
        // Mirror's NetworkServer.Spawn runs there and replicates to clients.
        DieTruly();
        
        if (createKeyEventActivated && isServer)
        {
            StartCoroutine(CreateKeyEventCoroutine());
        }
    }

    private IEnumerator CreateKeyEventCoroutine()
    {
        // The key appears where the boss stands after the 1.2 s wait, with no rotation.
        yield return new WaitForSeconds(1.2f);
        NetworkServer.Spawn(Instantiate(keyPrefab, transform.position, Quaternion.identity));
    }
}
