using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A prop on the network that takes hits and breaks. On the server, ApplyDamage takes each hit
/// that CheckCustomCondition accepts, while the prop can be broken (SetCanBeBroken) and, for a prop
/// breakable by element (isBreakableByElemental), only hits of its elementalType; it removes
/// GetClampedDamage of its damage from hp (maxHp at Awake) and raises OnDamaged. At 0 the prop
/// breaks: OnBreak runs on the server, and RpcBreak raises OnBreak_ClientSide on the clients. Its
/// drawing (TopdownActor, when it has one) plays the states GetTransition gives from Start, unless it was given others before; a prop
/// that is destroyed on break (destroyOnBreak) is taken off the server destroyTimer after breaking.
/// </summary>
public class BreakableProp : CombatBehaviour, IRandomID
{
    public float maxHp = 10f;
    [SyncVar] public float hp;
    [SyncVar] bool isBroken;
    bool canBeBroken = true;

    public bool isBreakableByElemental;
    public EDamageElementalType elementalType;
    public bool destroyOnBreak;
    public Timer destroyTimer = new Timer(1f);
    public bool showHPBarWhenDamaged = true;
    public GameObject breakFxPrefab;

    public TopdownActorRenderingMetadata TopdownActor { get; private set; }
    protected Animator2D_Basic animator;
    /// <summary>The push on the prop this frame, which a subclass may clear before Update.</summary>
    protected Vector3 externalForce;

    public int RandomID { get; private set; }

    public bool IsBroken => isBroken;
    public float HPRatio => maxHp > 0f ? hp / maxHp : 0f;
    public float CenterYPos => TopdownActor ? TopdownActor.CenterYPos : 0f;

    public event Action<BreakableProp> OnBreak;
    public event Action OnBreak_ClientSide;
    public event Action<DamageInstance> OnDamaged;

    protected virtual void Awake()
    {
        hp = maxHp;
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
        animator = TopdownActor ? TopdownActor.animator : null;
    }

    protected virtual void Start()
    {
        // A drawing given its states before it started (GolemTotem's Initialize) keeps them.
        if (animator && !animator.IsReady)
        {
            animator.SetTransition(GetTransition());
        }
    }

    protected virtual void Update()
    {
        if (isServer && isBroken && destroyOnBreak && destroyTimer.Update(Time.deltaTime))
        {
            NetworkServer.Destroy(gameObject);
        }
    }

    protected virtual void OnDrawGizmos()
    {
    }

    /// <summary>The drawing's states: IDLE until the prop breaks, then BROKEN.</summary>
    protected virtual List<FSMTransitionMetadata> GetTransition()
    {
        return new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE", "BROKEN", new FSMTransitionCriteria(() => IsBroken))
        };
    }

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    public void SetCanBeBroken(bool canBeBroken)
    {
        this.canBeBroken = canBeBroken;
    }

    public virtual float GetClampedDamage(float inputDamage)
    {
        return inputDamage;
    }

    public virtual bool CheckCustomCondition(DamageInstance instance)
    {
        return true;
    }

    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        if (!isServer || isBroken || !canBeBroken || !CheckCustomCondition(instance)
            || isBreakableByElemental && !instance.IsSameElementalType(elementalType))
        {
            instance.failed = EDamageFailType.Deny;
            return EApplyDamageResult.Fail;
        }

        float damage = GetClampedDamage(instance.damage);
        instance.damageResult = Mathf.RoundToInt(damage);
        hp = Mathf.Max(0f, hp - damage);
        OnDamaged?.Invoke(instance);
        if (hp <= 0f)
        {
            Break();
        }
        return EApplyDamageResult.Success;
    }

    /// <summary>Breaks the prop at once on the server, whatever its HP and whether it can be broken.</summary>
    public virtual void BreakForce()
    {
        if (!isServer || isBroken)
        {
            return;
        }
        hp = 0f;
        Break();
    }

    private void Break()
    {
        isBroken = true;
        OnBreak?.Invoke(this);
        RpcBreak();
    }

    /// <summary>Shows the HP bar again when the prop is hit.</summary>
    public void TurnOnHPBar()
    {
        showHPBarWhenDamaged = true;
    }

    /// <summary>Hides the HP bar the prop shows when hit.</summary>
    public void TurnOffHPBar()
    {
        showHPBarWhenDamaged = false;
    }

    [ClientRpc]
    protected virtual void RpcBreak()
    {
        UserCode_RpcBreak();
    }

    protected virtual void UserCode_RpcBreak()
    {
        OnBreak_ClientSide?.Invoke();
    }
}
