/*
 * Runs a melee lizard that keeps its distance between attacks. After each attack a 1.5 second
 * delay holds it still. A 2.5 second retry timer then runs while it keeps roughly 2 to 5 units
 * away. Once both timers are full it closes in and starts an attack within tryAttackRange. In rage
 * mode it only charges and the delay is cleared, and the movement type chosen each frame is
 * applied by the switch at the end.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class UnitAI_LizardAxeman : UnitAI_NewBasic
{
    private Unit_LizardAxeman lizard;
    public float tryAttackRange = 5f;
    public Timer tryAttackTimer = new Timer(2.5f);
    public Timer attackDelayTimer = new Timer(1.5f, false);

    private EApproachMovementType currentMovementType;



    private bool IsCanAttack
    {
        get => tryAttackTimer.Check() && attackDelayTimer.Check();
    }

    protected override void Awake()
    {
        base.Awake();
        lizard = GetComponent<Unit_LizardAxeman>();
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }


    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        UnitAvatar CurrentTarget = this.CurrentTarget;

        Vector2 distance = CurrentTarget.transform.position - transform.position;
        float magnitude = distance.magnitude;

        // Rage mode bypasses both timers, so no attack starts from here while it lasts.
        if (lizard.IsRageMode)
        {
            currentMovementType = EApproachMovementType.Closer;
            attackDelayTimer.Ratio = 0;
        }
        else
        {
            // The timers fill in sequence, delay first and then retry, and neither is scaled by
            // attack speed.
            if (!IsCanAttack)
            {
                if (!attackDelayTimer.Check())
                {
                    attackDelayTimer.AddTimer(Time.deltaTime);
                }
                else
                {
                    tryAttackTimer.AddTimer(Time.deltaTime);
                }
            }

            if (IsCanAttack)
            {
                // Out of range from a stop it starts chasing, and a retreat is cancelled, but a
                // chase already under way continues until the attack starts.
                if (currentMovementType == EApproachMovementType.None)
                {
                    if (magnitude > tryAttackRange)
                        currentMovementType = EApproachMovementType.Closer;
                }
                else if (currentMovementType == EApproachMovementType.Farther)
                {
                    currentMovementType = EApproachMovementType.None;
                }

                if (magnitude <= tryAttackRange)
                {
                    lizard.StartAttack();
                    // Update(0) adds no time; the retry timer then restarts at a random ratio up
                    // to 0.3, and the delay from zero.
                    tryAttackTimer.Update(0);
                    tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                    attackDelayTimer.Ratio = 0;
                }
            }
            else
            {
                if (!attackDelayTimer.Check())
                {
                    currentMovementType = EApproachMovementType.None;
                }
                else
                {
                    // The thresholds overlap so the lizard does not flip back and forth: from a
                    // stop it backs off under 2.5 and closes in over 5, a retreat ends at 3.5 and
                    // an approach at 2. At 2.2, for example, it backs off to 3.5 and then stands
                    // until the distance leaves 2.5 to 5.
                    if (currentMovementType == EApproachMovementType.None)
                    {
                        if (magnitude < 2.5f)
                        {
                            currentMovementType = EApproachMovementType.Farther;
                        }
                        else if (magnitude > 5f)
                        {
                            currentMovementType = EApproachMovementType.Closer;
                        }
                    }
                    else if (currentMovementType == EApproachMovementType.Closer)
                    {
                        if (magnitude <= 2f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                    else if (currentMovementType == EApproachMovementType.Farther)
                    {
                        if (magnitude >= 3.5f)
                        {
                            currentMovementType = EApproachMovementType.None;
                        }
                    }
                }
            }
        }

        switch (currentMovementType)
        {
            case EApproachMovementType.None:
                Avatar.Stop();
                break;

            case EApproachMovementType.Farther:
                Avatar.Move(-distance);
                break;

            case EApproachMovementType.Closer:
                if (IsPathAvailable)
                {
                    Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                    if (movePos.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                    }
                    else
                    {
                        Avatar.Move(movePos);
                    }
                }
                else
                {
                    Avatar.Move(distance);
                }
                break;
        }
    }
}
