/*
 * Tries an attack every 3 s of attack-speed-scaled time while the unit is idle, but only while it
 * has fewer than 3 followers.
 */
using UnityEngine;

public class UnitAI_PoisonDemon : UnitAI_NewBasic
{
    private Unit_PoisonDemon poisonDemon;

    public Timer tryAttackTimer = new Timer(3f);

    protected override void Awake()
    {
        base.Awake();

        poisonDemon = GetComponent<Unit_PoisonDemon>();
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();

        if (poisonDemon.currentState != Unit_PoisonDemon.EState.Idle)
        {
            return;
        }
        
        // A bonus of 50 gives 1.5, so the 3 s timer fires after 2 s.
        var speed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;

        if (tryAttackTimer.Update(speed * Time.deltaTime))
        {
            if (Avatar.FollowersCount < 3)
            {
                poisonDemon.Attack();   
            }
        }
    }
}
