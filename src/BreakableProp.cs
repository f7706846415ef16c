using System;
using Mirror;
using UnityEngine;

/// <summary>
/// A prop on the network that takes hits and breaks. On the server, ApplyDamage takes each hit
/// that CheckCustomCondition accepts, while the prop can be broken (SetCanBeBroken), and removes
/// GetClampedDamage of its damage from hp (maxHp at Awake). At 0 the prop breaks: OnBreak runs on
/// the server, and RpcBreak raises OnBreak_ClientSide on the clients.
/// </summary>
public class BreakableProp : CombatBehaviour
{
    public float maxHp = 10f;
    [SyncVar] public float hp;
    [SyncVar] bool isBroken;
    bool canBeBroken = true;

    public bool IsBroken => isBroken;

    public event Action<BreakableProp> OnBreak;
    public event Action OnBreak_ClientSide;

    protected virtual void Awake()
    {
        hp = maxHp;
    }

    protected virtual void OnDrawGizmos()
    {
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
        if (!isServer || isBroken || !canBeBroken || !CheckCustomCondition(instance))
        {
            instance.failed = EDamageFailType.Deny;
            return EApplyDamageResult.Fail;
        }

        float damage = GetClampedDamage(instance.damage);
        instance.damageResult = Mathf.RoundToInt(damage);
        hp = Mathf.Max(0f, hp - damage);
        if (hp <= 0f)
        {
            isBroken = true;
            OnBreak?.Invoke(this);
            RpcBreak();
        }
        return EApplyDamageResult.Success;
    }

    [ClientRpc]
    protected virtual void RpcBreak()
    {
        OnBreak_ClientSide?.Invoke();
    }
}
