/*
 * Keeps a missile-launching golem at mid range. Whenever it can move, the target is within
 * tryAttackMaxDistance and the attack interval elapses, it attacks, whatever its movement.
 * Movement is a small state machine: beyond 75% of the max distance it approaches, under the min
 * distance it makes a short run in a random direction, and in between it usually pauses and
 * sometimes wanders. Every run ends in a 0.5 second pause.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class UnitAI_LibraryMissileGolem : UnitAI_NewBasic
{
    public Timer attackIntervalTimer = new Timer(3f);
    public float tryAttackMinDistance = 2f;
    public float tryAttackMaxDistance = 6f;
    public float runningTime = 1.5f;
    private Timer runningTimer = new Timer(2f);
    private Timer movingIntervalTimer = new Timer(0.5f);

    private bool isMovingInterval;
    private bool isRunning;
    private bool isRandomMove;

    private Unit_LibraryMissileGolem golem;

    protected override void Start()
    {
        base.Start();

        golem = GetComponent<Unit_LibraryMissileGolem>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        UnitAvatar CurrentTarget = this.CurrentTarget;

        Vector2 distance = CurrentTarget.transform.position - transform.position;

        float attackSpeedMultiplier = ((100 + Avatar.GetBonusAttackSpeed()) / 100f);
        // Because of short-circuiting, the interval timer advances only while the golem can move
        // and the target is within range.
        if (Avatar.CanMove &&
            (distance.magnitude <= tryAttackMaxDistance) &&
            attackIntervalTimer.Update(Time.deltaTime * attackSpeedMultiplier))
        {
            // The horizontal offset is truncated toward zero, so a target 2.7 units to the right
            // passes 2 and one 0.4 units to the left passes 0.
            golem.Attack((int)distance.x);
        }

        if ((Avatar.CanMove == false) ||
            (isMovingInterval == true))
        {
            Avatar.Stop();

            if (isMovingInterval &&
                movingIntervalTimer.Update(Time.deltaTime))
            {
                isMovingInterval = false;
            }
        }
        else if (isRunning)
        {
            if (isRandomMove == false)
            {
                Avatar.TopdownRigidbody.Direction = -distance.x;
                Avatar.Move(-distance);
            }

            if (runningTimer.Update(Time.deltaTime))
            {
                isRunning = false;
                isMovingInterval = true;
            }
        }
        else
        {
            // With the default 6 max distance, the golem approaches beyond 4.5 units.
            if (distance.magnitude > tryAttackMaxDistance * 0.75f)
            {
                if (IsPathAvailable)
                {
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.TopdownRigidbody.Direction = movePos.x;
                        Avatar.Move(movePos);
                    }
                }
                else
                {
                    Avatar.TopdownRigidbody.Direction = distance.x;
                    Avatar.Move(distance);
                }
            }
            else if (distance.magnitude < tryAttackMinDistance)
            {
                isRandomMove = true;
                isRunning = true;

                Vector2 randomVector = Random.insideUnitCircle;

                Avatar.TopdownRigidbody.Direction = randomVector.x;
                Avatar.Move(randomVector);
                // A close-range run lasts 1.5 × 0.25 to 0.5, so 0.375 to 0.75 seconds; resetting
                // Ratio restarts the timer with the new length.
                runningTimer.time = runningTime * Random.Range(0.25f, 0.5f);
                runningTimer.Ratio = 0;
            }
            else
            {
                // About 75% of the time the golem pauses; otherwise it wanders for 1.125 to 1.5
                // seconds.
                if (Random.Range(0f, 1f) > 0.25f)
                {
                    isMovingInterval = true;
                    movingIntervalTimer.SetTimer(0);
                    Avatar.Stop();
                }
                else
                {
                    Vector2 randomVector = Random.insideUnitCircle;

                    Avatar.TopdownRigidbody.Direction = randomVector.x;
                    Avatar.Move(randomVector);
                    isRandomMove = true;
                    isRunning = true;
                    runningTimer.time = runningTime * Random.Range(0.75f, 1f);
                    runningTimer.Ratio = 0;
                }
            }
        }
    }

    protected override void OnLostTarget()
    {
        base.OnLostTarget();

        Avatar.Stop();
    }
}
