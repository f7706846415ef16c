/*
 * Runs a melee ghost while it has a target, with the ranged ghost's scheme plus two rules: nothing
 * happens while the unit is mid-attack, and an attack needs a clear line to the target. A raycast
 * against tile and pit layers, repeated every 0.166 seconds, sets canAttack. While it is false the
 * ghost keeps chasing along the path even inside tryAttackRange, and it stops and attacks only
 * when the line is clear and the target is within range.
 */
using UnityEngine;

public class UnitAI_LibraryGhost_Melee : UnitAI_NewBasic
{
    [Header("랜덤 움직임")] public bool enabledRandomPatrol = false;
    private bool randomPatrol = false;
    private bool canAttack = false;

    private Unit_LibraryGhost_Melee melee;

    [Header("Ghost Melee")]
    public float tryAttackRange = 4f;
    public Timer tryAttackTimer = new Timer(2f);
    public Timer randomPatrolStartTimer = new Timer(4f);
    public Timer randomPatrolTimer = new Timer(1.5f);
    private Timer raycastTimer = new Timer(0.166f);

    protected override void Awake()
    {
        base.Awake();

        melee = GetComponent<Unit_LibraryGhost_Melee>();
        tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        // Returning here also freezes the attack timer, so the wait for the next attack counts
        // only time spent not attacking.
        if (melee.IsAttacking)
        {
            return;
        }

        float attackSpeedMultiplier = ((100 + Avatar.GetBonusAttackSpeed()) / 100f);
        tryAttackTimer.AddTimer(Time.deltaTime * attackSpeedMultiplier);

        Vector2 distance = Avatar.CurrentLookingPosition - (Vector2)transform.position;

        if (raycastTimer.Update(Time.deltaTime))
        {

            // The ray is as long as the distance to the target, so only walls or pits between the
            // two block the attack; the result stays in canAttack until the next cast.
            var hits = Physics2D.Raycast(transform.position, distance.normalized, distance.magnitude, CombatManager.TileLayerMask | CombatManager.PitLayerMask);

            if (hits)
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }

        if (randomPatrol)
        {
            if (randomPatrolTimer.Update(Time.deltaTime))
            {
                EndRandomPatrol();
            }
        }
        else if ((canAttack == false) ||
            (distance.magnitude > tryAttackRange))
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

        if ((randomPatrol == false) &&
            (canAttack == true) &&
            (distance.magnitude <= tryAttackRange))
        {
            EndRandomPatrol();
            Avatar.Stop();

            // Update(0) adds no time and only tells whether the scaled wait above has finished;
            // afterwards the ratio restarts between 0 and 0.3.
            if (tryAttackTimer.Update(0))
            {
                tryAttackTimer.Ratio = UnityEngine.Random.Range(0f, 0.3f);

                melee.Attack();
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
