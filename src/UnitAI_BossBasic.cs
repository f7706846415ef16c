using System;
using System.Collections;
using Mirror;
using UnityEngine;

/// <summary>
/// The AI base of bosses, on top of UnitAI_NewBasic. Its spawner runs EnterAction (the intro)
/// before enabling it, and hands it the arena (Environment) with what the dramatic death and a
/// phase change begin and end (ActivateDramaticDie, ActivatePhaseChange). Each hit is checked on
/// the server (CheckDeadlyDamage): a hit that empties HP while lives remain (Life) costs a life
/// instead, holding the boss at 1 HP (OnLifeDecreased); the last one, with the dramatic death
/// active, leaves the boss at 1 HP in its deadly state (OnDeadlyState, BeginDramaticDie) until it
/// dies truly (DieTruly) and tells the spawner the death is over (DramaticDieCompleted).
/// </summary>
public class UnitAI_BossBasic : UnitAI_NewBasic
{
    [SyncVar] public bool hardPatternActivated;
    public bool ignoreDifferentRoom = true;

    /// <summary>Raised on the server when the boss dies truly.</summary>
    public Action onFinalDeath;

    private bool dramaticDieActivated;
    private Action beginDramaticDie;
    private Action endDramaticDie;
    private Action beginPhaseChange;
    private Action endPhaseChange;
    private int lifeLost;

    public bool NetworkhardPatternActivated { get => hardPatternActivated; set => hardPatternActivated = value; }

    /// <summary>How many times an emptied HP bar costs a life instead of the boss's death.</summary>
    public virtual int Life => 0;
    public bool IsLifeDecreased { get; protected set; }
    public bool IsDramaticDying { get; private set; }
    public BossEnvironment Environment { get; private set; }
    protected UI_BossHPBar curHpBar;

    protected override void Awake()
    {
        base.Awake();
        Avatar.OnDamagedServerside += CheckDeadlyDamage;
    }

    protected override void Update()
    {
        if (IsDramaticDying)
        {
            return;
        }
        base.Update();
    }

    public virtual IEnumerator EnterAction(UnitAvatar challenger, int bossType = 0)
    {
        yield break;
    }

    /// <summary>Sets the boss as EnterAction would have left it when the intro is skipped.</summary>
    public virtual void SkipEnterAction(UnitAvatar challenger)
    {
    }

    public virtual void ActivateDramaticDie(BossEnvironment environment, Action beginDramaticDie, Action endDramaticDie)
    {
        Environment = environment;
        dramaticDieActivated = true;
        this.beginDramaticDie = beginDramaticDie;
        this.endDramaticDie = endDramaticDie;
    }

    public void ActivatePhaseChange(Action beginPhaseChange, Action endPhaseChange)
    {
        this.beginPhaseChange = beginPhaseChange;
        this.endPhaseChange = endPhaseChange;
    }

    public virtual void SetHpBar(UI_BossHPBar hpBar)
    {
        curHpBar = hpBar;
    }

    protected virtual void CheckDeadlyDamage(DamageInstance damage)
    {
        if (Avatar.hp > 0f || Avatar.IsDead || IsDramaticDying)
        {
            return;
        }

        if (lifeLost < Life)
        {
            lifeLost++;
            Avatar.SetHp(1f);
            Avatar.StartLifeInvincible();
            OnLifeDecreased(Life - lifeLost);
        }
        else if (dramaticDieActivated)
        {
            IsDramaticDying = true;
            Avatar.SetHp(1f);
            Avatar.StartLifeInvincible();
            Avatar.NetworkcanBeTarget--;
            OnDeadlyState(damage);
            beginDramaticDie?.Invoke();
            BeginDramaticDie();
        }
    }

    protected virtual void OnLifeDecreased(int currentLife)
    {
    }

    /// <summary>The boss stops what it does as its last hit leaves it at death's door.</summary>
    protected virtual void OnDeadlyState(DamageInstance damage)
    {
        Avatar.CancelCurrentAction();
    }

    protected virtual void BeginDramaticDie()
    {
    }

    /// <summary>Brings the dramatic death to its end at once; each boss finishes its own.</summary>
    public virtual void SkipDramaticDie()
    {
    }

    protected void DramaticDieCompleted()
    {
        endDramaticDie?.Invoke();
    }

    protected void DieTruly()
    {
        Avatar.StopLifeInvincible();
        Avatar.ForceDie();
        onFinalDeath?.Invoke();
    }

    protected virtual void BeginPhaseChange()
    {
        beginPhaseChange?.Invoke();
    }

    public virtual void SkipPhaseChange()
    {
    }

    protected void EndPhaseChange()
    {
        endPhaseChange?.Invoke();
    }
}
