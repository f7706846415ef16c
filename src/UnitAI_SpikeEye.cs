/*
 * Makes the spike eye attack on a timer that runs only while it is idle with an enemy found, sped
 * up by attack speed. A random start ratio staggers eyes that spawn together.
 */
using UnityEngine;

public class UnitAI_SpikeEye : UnitAI_NewBasic
{
    private Unit_SpikeEye spikeEye;

    #region public Timers & Vars
    public Timer attackTimer = new Timer(1.5f);
    #endregion

    protected override void Awake()
    {
        base.Awake();
        spikeEye = GetComponent<Unit_SpikeEye>();
        attackTimer.Ratio = Random.Range(0f, 0.75f);
    }

    protected override void OnAIUpdate_FoundEnemy()
    {
        base.OnAIUpdate_FoundEnemy();
        if (spikeEye.CurrentAction != Unit_SpikeEye.ECurrentAction.None) return;

        float attackSpeed = (100 + Avatar.GetBonusAttackSpeed()) / 100f;
        // A bonus of 25 gives 1.25, so the 1.5 s timer fires after 1.2 s.
        if (attackTimer.Update(Time.deltaTime * attackSpeed))
        {
            spikeEye.Attack();
        }
    }
}
