using System.Collections;
using UnityEngine;

/// <summary>
/// The armadillo golem as its BossSpawner holds it: the owner that starts the golem
/// (Unit_ArmadilloGolem) and its attack AI (UnitAI_ArmadilloGolem), which runs while this AI does.
/// The golem wakes dead; the intro revives it over its arena's boss zone with the hard pattern
/// set. Each of its lives lost strikes its slot, makes it say an error and fills its HP again (its
/// totems come more as lives go); the last hit breaks it down: it dies, shows its error, then
/// falls apart with its hands before the spawner's rewards come.
/// </summary>
public class UnitAI_ArmadilloGolemBoss : UnitAI_BossBasic
{
    public int life = 2;
    public float errorDelay = 1f;
    public float destroyDelay = 2.5f;
    public float endDelay = 1f;

    private Unit_ArmadilloGolem golem;
    private UnitAI_ArmadilloGolem golemAI;

    public override int Life => life;

    protected override void Awake()
    {
        base.Awake();
        golem = GetComponent<Unit_ArmadilloGolem>();
        golemAI = GetComponent<UnitAI_ArmadilloGolem>();
        golem.owner = golem;
        golem.maxLife = life;
        golem.curLife = life;
    }

    private void OnEnable()
    {
        golemAI.enabled = true;
    }

    private void OnDisable()
    {
        golemAI.enabled = false;
    }

    public override IEnumerator EnterAction(UnitAvatar challenger, int bossType = 0)
    {
        WakeUp();
        yield return new WaitForSeconds(1f);
    }

    public override void SkipEnterAction(UnitAvatar challenger)
    {
        if (Avatar.IsDead)
        {
            WakeUp();
        }
    }

    private void WakeUp()
    {
        golemAI.armadilloEnvironment = Environment as BossEnvironment_MadArmadillo;
        if (Environment)
        {
            golemAI.SetArea(Environment.BossZoneBottomLeft, Environment.BossZoneTopRight);
        }
        golemAI.hardPatternActivated = hardPatternActivated;
        Avatar.Revive(Avatar.MaxHp);
    }

    protected override void OnLifeDecreased(int currentLife)
    {
        base.OnLifeDecreased(currentLife);
        golem.curLife = currentLife;
        golem.CreateSlotHitFx();
        golemAI.SayErrorMessage();
        Avatar.Heal(Avatar.MaxHp, false);
        Avatar.StopLifeInvincible();
    }

    protected override void BeginDramaticDie()
    {
        golemAI.enabled = false;
        golem.AllDestoryToten();
        StartCoroutine(DramaticDieCoroutine());
    }

    private IEnumerator DramaticDieCoroutine()
    {
        DieTruly();
        yield return new WaitForSeconds(errorDelay);
        golem.SetError_DramaticDying();
        golemAI.SayErrorMessage_DramaticDying();
        yield return new WaitForSeconds(destroyDelay);
        golem.SetDestroy_DramaticDying();
        golem.CreateSlotOutFx();
        yield return new WaitForSeconds(endDelay);
        DramaticDieCompleted();
    }
}
