/*
 * Runs a flower that alternates between hiding underground and surfacing to shoot. Each time it
 * hides, OnHide picks a new spot near the target as the path destination; while hidden it walks
 * there, and on surfacing OnShow grants one fire chance. The attack timer advances only while the
 * flower is above ground, scaled by attack speed. Line of sight is rechecked every 0.166 s and
 * decides both whether the flower may shoot and how fast the hide and show timers run. Losing the
 * target forces the flower to surface and rerolls its timers.
 */
using UnityEngine;

public class UnitAI_SkelFlower : UnitAI_NewBasic
{
    #region Components
    private Unit_SkelFlower skelFlower;
    #endregion

    #region public Timers & Vars

    [Header("SkelFlower")]
    public float tryAttackRange = 6f;
    public Timer tryAttackTimer = new Timer(3f);
    private Timer raycastTimer = new Timer(0.166f);
    public Timer hideTimer = new Timer(3f);
    public Timer showTimer = new Timer(1.5f);
    /// <summary>
    /// Path destination while an enemy is found. Only OnHide and OnStartServer set it, and it falls
    /// back to the flower's current position.
    /// </summary>
    private Vector3 moveTargetPoint = Vector3.zero;

    [Header("Idle Moving Override")]
    public float idleMovingTime = 0.3f;
    public float idleMoveTime = 1f;
    #endregion

    /// <summary>
    /// Cached result of the last raycast: true when no tile lies between the flower and the target.
    /// </summary>
    private bool canAttack;
    /// <summary>
    /// One shot per surfacing. OnShow sets it, and the shooting check clears it.
    /// </summary>
    private bool fireChance;

    protected override void Awake()
    {
        base.Awake();

        skelFlower = GetComponent<Unit_SkelFlower>();

        // NOT override idleMoveTimer, it WAS idleMovingTimer
        idleMovingTimer.time = idleMovingTime;
        idleMoveTimer.time = idleMoveTime;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        fireChance = false;
        // Subscribed on the server; the handlers also check isServer before changing state.
        skelFlower.OnHide += OnHide;
        skelFlower.OnShow += OnShow;
        moveTargetPoint = transform.position;

        // treats 0.5f as hide attack cycle
        tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
        // Random start ratios stagger flowers that spawn together.
        hideTimer.Ratio = Random.Range(0f, 0.5f);
        showTimer.Ratio = Random.Range(0f, 0.5f);
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        base.OnAIUpdate_PeacefulState();

        if (skelFlower.IsHide)
        {
            if (showTimer.Update(Time.deltaTime))
            {
                Avatar.Stop();
                skelFlower.Show();
            }
        }
        else
        {
            Avatar.Stop();
            // In the peaceful state the hide timer runs at half speed, so its 3 s interval takes 6
            // s before the flower burrows.
            if (!skelFlower.IsHiding && !skelFlower.IsAttacking && hideTimer.Update(Time.deltaTime * 0.5f))
            {
                hideTimer.Ratio = Random.Range(0f, 0.5f);
                skelFlower.Hide();
            }
        }
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if(skelFlower.IsAttacking) return;

        // A bonus of 50 gives 1.5, so the 3 s attack timer fills in 2 s; a bonus of -50 gives 0.5
        // and 6 s.
        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;

        // if the flower is hide, stop tryAttack timer
        if (skelFlower.IsHide == false)
        {
            tryAttackTimer.AddTimer(Time.deltaTime * attackSpeed);
        }
        Vector2 distance = CurrentTarget.transform.position - transform.position;
        if (raycastTimer.Update(Time.deltaTime))
        {
            if (Physics2D.Raycast(transform.position, distance.normalized, distance.magnitude, CombatManager.TileLayerMask))
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (skelFlower.IsHiding == false)
        {
            // All four conditions must hold in the same frame. fireChance is cleared even when the
            // timer isn't ready, so that surfacing yields no shot.
            if (fireChance && canAttack && distance.magnitude < tryAttackRange && skelFlower.IsReadyToAttack)
            {
                // Update(0) adds no time; it fires only if the scaled accumulation has already
                // filled the timer.
                if (tryAttackTimer.Update(0f))
                {
                    tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                    skelFlower.Attack();
                }
                fireChance = false;
            }

            if (skelFlower.IsAttacking == false)
            {
                // The flower hides twice as fast when it can't see the target.
                if(hideTimer.Update(Time.deltaTime * (canAttack == false ? 2f : 1f)))
                {
                    hideTimer.Ratio = Random.Range(0f, 0.2f);
                    skelFlower.Hide();
                }
                // Returning here skips the hidden branch; while an attack plays, the method falls
                // through and does nothing more.
                return;
            }
        }
        else if (skelFlower.IsHide) // wait to show up
        {
            // If the flower is hide and it doesn't saw the target,
            // let it move
            if (IsPathAvailable)
            {
                Vector2 moveVec = CurrentPathNode - transform.position;
                // Within 0.5 of a node the flower advances to the next node, and it stops when
                // MoveNextPathNode returns true.
                if (moveVec.magnitude < 0.5f)
                {
                    if (MoveNextPathNode()) Avatar.Stop();
                }
                else
                {
                    Avatar.Move(moveVec);
                }
            }
            else
            {
                Avatar.Stop();
            }

            // The flower surfaces twice as fast when the target is in sight.
            if (showTimer.Update(Time.deltaTime * (canAttack ? 2f : 1f)))
            {
                Avatar.Stop();
                skelFlower.Show();
            }
        }
    }

    protected override void OnLostTarget()
    {
        base.OnLostTarget();

        // If SkelFlower undergerounded, ensure it surface
        if (skelFlower.IsHide)
        {
            Avatar.Stop();
            skelFlower.Show();

            // Rerolls all three timers so the next encounter starts from a fresh random phase.
            tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
            showTimer.Ratio = Random.Range(0f, 0.5f);
            hideTimer.Ratio = Random.Range(0f, 0.5f);
        }
    }

    protected override Vector3 GetPathDestinationOnFoundEnemy()
    {
        // Paths to the spot chosen at the last hide rather than to the target itself.
        return moveTargetPoint;
    }

    protected override Vector3 GetAimPositionOnFoundEnemy()
    {
        return CurrentTarget.transform.position;
    }

    private void OnShow()
    {
        if (isServer)
        {
            fireChance = true;
        }
    }

    private void OnHide()
    {
        if (isServer)
        {
            if (CurrentTarget != null)
            {
                // Allows up to 50 random tries to find a landing spot around the target.
                int validationCount = 50;
                Vector3 targetPos = CurrentTarget.transform.position;
                Vector3 nextMovePos = Vector3.zero;
                while (validationCount > 0)
                {
                    Vector3 dir = UnityEngine.Random.insideUnitCircle.normalized;
                    // Distance runs from 4 to three quarters of tryAttackRange, which is 4 to 4.5
                    // with the default of 6.
                    float dist = Random.Range(4f, tryAttackRange * 0.75f);
                    RaycastHit2D hit = Physics2D.Raycast(targetPos, dir, dist, CombatManager.TileLayerMask | CombatManager.PitLayerMask);
                    // A spot is accepted only when the ray from the target hits no tile or pit.
                    if (!hit)
                    {
                        nextMovePos = targetPos + dir * dist;
                        break;
                    }
                    --validationCount;
                }
                // After 50 failed tries, the flower keeps its current position as the destination.
                if (validationCount > 0)
                    moveTargetPoint = nextMovePos;
                else
                    moveTargetPoint = transform.position;
            }
            else
            {
                moveTargetPoint = transform.position;
            }
        }
    }
}
