/*
 * Attacks the target when it is within tryAttackRange and a tile raycast finds a clear line;
 * otherwise, after a delay, walks along the path or straight at it. The attack and move-delay
 * timers advance by attack-speed-scaled time.
 */
using UnityEngine;

public class UnitAI_RabbitFanatic : UnitAI_NewBasic
{
    public float tryAttackRange = 6f;
    
    public Timer tryAttackTimer = new Timer(3f);
    /// <summary>
    /// Line of sight is rechecked about six times a second; canAttack keeps the last result between
    /// checks.
    /// </summary>
    Timer raycastTimer = new Timer(0.166f);
    private bool canAttack;
    
    public Timer moveDelayTimer = new Timer(0.5f, false, false);

    private Unit_RabbitFanatic unit;

    protected override void Awake()
    {
        base.Awake();

        unit = GetComponent<Unit_RabbitFanatic>();

        // A random start of up to 0.7 staggers the first attacks of different units.
        tryAttackTimer.Ratio = Random.Range(0f, 0.7f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        var delta = ((100 + Avatar.GetBonusAttackSpeed()) / 100f) * Time.deltaTime;
        
        // Filled every frame here; the Update(0f) below only tests it without adding time.
        tryAttackTimer.AddTimer(delta);
        
        var offset = (Vector2)(CurrentTarget.transform.position - transform.position);
        
        if (raycastTimer.Update(Time.deltaTime))
        {
            if (Physics2D.Raycast(transform.position, offset.normalized, offset.magnitude, CombatManager.TileLayerMask))
            {
                canAttack = false;
            }
            else
            {
                canAttack = true;
            }
        }
        
        if (canAttack && offset.magnitude <= tryAttackRange)
        {
            // Reset on every frame the unit can attack, so after losing range or sight it stands
            // still until the delay timer fires.
            moveDelayTimer.SetTimer(0f);
            
            Avatar.Stop();

            if (tryAttackTimer.Update(0f))
            {
                // After an attack the timer restarts from a random 0 to 0.3.
                tryAttackTimer.Ratio = Random.Range(0f, 0.3f);
                unit.Attack();
            }   
        }
        else
        {
            if (moveDelayTimer.Update(delta))
            {
                if (IsPathAvailable)
                {
                    var nodeDir = (Vector2)CurrentPathNode - (Vector2)transform.position;
                    
                    // Within 0.5 units of the node, it advances to the next node and skips moving
                    // this frame.
                    if (nodeDir.magnitude < 0.5f)
                    {
                        MoveNextPathNode();
                        return;
                    }
                    
                    Avatar.Move(nodeDir);
                }
                else
                {
                    Avatar.Move(offset);
                }
            }
            else
            {
                Avatar.Stop();
            }
        }
    }
}
