/*
 * Runs a ranged ghost while it has a target: an attack timer advances by frame time scaled with
 * attack speed, the ghost closes in along the path (or straight) while the target is beyond
 * tryAttackRange, and inside that range it stops and fires once the timer is full. Range is
 * measured from the laser's fire position, not the unit's pivot.
 */
using UnityEngine;

public class UnitAI_LibraryGhost_Laser : UnitAI_NewBasic
{
    [Header("랜덤 움직임")] public bool enabledRandomPatrol = false;
    private bool randomPatrol = false;

    private Unit_LibraryGhost_Laser Laser;

    [Header("Ghost Laser")]
    public float tryAttackRange = 10f;
    public Timer tryAttackTimer = new Timer(2f);
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);

    protected override void Awake()
    {
        base.Awake();

        Laser = GetComponent<Unit_LibraryGhost_Laser>();
        // A random start ratio between 0 and 0.7 spreads out the first shots of ghosts spawned
        // together.
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Bonus attack speed is a percentage: a bonus of 50 gives (100 + 50) / 100 = 1.5, so the 2
        // second timer fills in about 1.33 seconds.
        float attackSpeedMultiplier = ((100 + Avatar.GetBonusAttackSpeed()) / 100f);
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);

        Vector2 distance = Avatar.CurrentLookingPosition - Laser.GetFirePos();

        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else if (distance.magnitude > tryAttackRange)
        {
            if (IsPathAvailable)
            {
                Vector2 movePos = (Vector2)(CurrentPathNode - transform.position);
                // Within 0.5 units the node counts as reached, so the route advances instead of
                // moving this frame.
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
        }
        else if (randomPatrolStartTimer.Update(Time.deltaTime))
        {
            Avatar.Move(UnityEngine.Random.insideUnitCircle);
            randomPatrol = true;
        }
        else
        {
            Avatar.Stop();
        }

        if ((randomPatrol == false) && (distance.magnitude <= tryAttackRange))
        {
            EndRandomPatrol();
            Avatar.Stop();

            // Time was already added above, so Update(0) adds nothing and only reports whether the
            // wait is over.
            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);

                Laser.Attack();
            }
        }
    }

    private void EndRandomPatrol()
    {
        Avatar.Stop();
        randomPatrol = false;
        randomPatrolStartTimer.Ratio = UnityEngine.Random.Range(0f, 0.5f);
        randomPatrolTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);
    }
}
