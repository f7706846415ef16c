/*
 * Base for a timed, stackable effect that lives as its own networked object tied to a target unit.
 * The server calls Initialize, which sets the target, the amplification, the duration (scaled by
 * the caster's BuffDuration stat unless ignored) and stack 1, then spawns the object.
 * OnStartServer restarts the timer and applies the status once. Each server frame pushes the timer
 * ratio and stack count to the target's HUD, and ends the buff when the timer elapses or the
 * target dies. Subclasses hook in through InitializeInner, ApplyStatusInner/RemoveStatusInner and
 * DestroyInner, while clients play start effects and keep the looping effect on the target.
 */
#region Statistics
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
#endregion

public abstract class CharacterBuff : NetworkBehaviour
{
    /// <summary>
    /// AddStack stops raising CurrentStack at this value; with the default of 1, reapplying only
    /// refreshes the duration.
    /// </summary>
    public virtual int MaxStackCount { get; } = 1;
    public abstract string ID { get; }

    #region Inspector
    [Header("Duration")]
    public float defaultDuration = 5f;

    [Message("버프 시간 증가 효과를 무시합니다(예: 시스템 버프의 경우)")]
    public bool ignoreDurationBonus = false;

    [Header("Duration Options")]
    public bool renewDurationOnStacked = true;

    [Header("Start Fx")]
    public GameObject startFxPrefab;
    public EventReference startFxEvent;

    [Header("Loop Fx")]
    public ELoopFxType loopFxType;
    public GameObject loopFxPrefab;
    protected GameObject loopFxObject;
    protected ElementalParticle loopElementalParticle;

    public EStickLocalPositionType stickLocalPositionType;
    public Vector3 stickPosition;
    
    [Header("HUD Prefab")]
    public string HUD_ID;
    #endregion

    #region Public Values
    /// <summary>
    /// The 10-second value is replaced by Initialize before the buff runs.
    /// </summary>
    private Timer buffTimer = new Timer(10.0f);
    
    public float BuffDuration
    {
        get { return buffTimer.time; }
        set { buffTimer.time = value; }
    }
    
    public float BuffTimerRatio => buffTimer.Ratio;

    public void CreateEffectHUD()
    {
        Target.CreateEffectHUD(HUD_ID, GetBuffHUDID());
    }

    public void RemoveEffectHUD()
    {
        Target.DestroyEffectHUD(GetBuffHUDID());
    }

    /// <summary>
    /// HUD key used by the create, update and remove calls; an override should return the same key
    /// every time, since each call looks it up afresh.
    /// </summary>
    public virtual string GetBuffHUDID()
    {
        return "Buff_" + ID;
    }

    public int CurrentStack { get; protected set; }

    public bool IsEndBuff { get; private set; } = false;
    #endregion

    public float Amplified { get; private set; } = 1.0f;
    
    protected virtual void Start()
    {
        if (loopFxPrefab)
        {
            // Spawned far off-screen at (-4000, 4000) and moved onto the target by the client
            // update; hidden effects are parked at the same spot.
            loopFxObject = UnityEngine.Object.Instantiate(loopFxPrefab, new Vector3(-4000.0f, 4000.0f, 0.0f), Quaternion.identity);
            loopElementalParticle = loopFxObject.GetComponent<ElementalParticle>();
        }
    }

    protected virtual void OnDestroy()
    {
        if (loopFxObject)
        {
            if (loopElementalParticle)
            {
                loopElementalParticle.Stop();
                loopElementalParticle = null;
            }

            loopFxObject.transform.position = new Vector3(-4000.0f, 4000.0f, 0.0f);
            UnityEngine.Object.Destroy(loopFxObject.gameObject);
            loopFxObject = null;
        }
    }

    void Update()
    {
        if (isServer)
        {
            OnUpdate_Server();

            // IsEndBuff keeps Destroy from running again during the 0.5 s before the object is
            // removed.
            if (IsEndBuff == false)
            {
                // Because the dead check comes first, a dead target ends the buff even with time
                // left.
                if (Target.IsDead || buffTimer.Update(Time.deltaTime))
                {
                    Destroy();
                }
            }
        }
        
        if (isClient)
        {
            OnUpdate_Client();
        }
    }

    protected virtual void OnUpdate_Server()
    {
        Target.SetEffectHUDFillAmount(GetBuffHUDID(), BuffTimerRatio);
        Target.SetEffectHUDValue(GetBuffHUDID(), CurrentStack.ToString());
    }

    protected virtual void OnUpdate_Client()
    {
        if (loopFxObject)
        {
            // Mirrors the effect to the sign of the target's x scale. If the target is gone or the
            // buff has ended, the effect is parked off-screen instead.
            if (Target && IsEndBuff == false)
            {
                loopFxObject.transform.localScale = new Vector3(Mathf.Sign(Target.transform.localScale.x), 1.0f, 1.0f);

                SetLoopFxPositionClientside(loopFxObject, Target);
            }
            else
            {
                loopFxObject.transform.position = new Vector3(-4000.0f, 4000.0f, 0.0f);
            }
        }
    }

    protected virtual void SetLoopFxPositionClientside(GameObject loopFxObject, UnitAvatar target)
    {
        if (target.TopdownActor)
        {
            if (loopElementalParticle)
            {
                // The particle matrix is set only while ParticlePhase is 0. In every phase the
                // object follows the target's centre, half its TopdownActor height above its
                // position.
                if (loopElementalParticle.ParticlePhase == 0)
                {
                    loopElementalParticle.SetMatrix(false, (Vector2)(target.transform.position + new Vector3(0.0f, target.TopdownActor.size.y * 0.5f)), target.TopdownActor.size);
                }
            }
                        
            loopFxObject.transform.position = target.transform.position + new Vector3(0.0f, target.TopdownActor.size.y * 0.5f);
        }
        else
        {
            loopFxObject.transform.position = target.transform.position;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Resets the timer so the duration counts from spawn. ApplyStatus runs here, after
        // Initialize has set Target and Amplified.
        buffTimer.SetTimer(0.0f);

        ApplyStatus();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        Vector3 pos;
        // Start effects appear at the target's centre when it has a TopdownActor, otherwise at the
        // buff's own position.
        if (Target && Target.TopdownActor)
        {
            pos = Target.transform.position + new Vector3(0.0f, Target.TopdownActor.size.y * 0.5f);
        }
        else
        {
            pos = this.transform.position;
        }

        if (startFxPrefab)
        {
            SpriteFx.Pool.Spawn(startFxPrefab, pos);
        }
        
        if (startFxEvent.IsNull == false)
        {
            RuntimeManager.PlayOneShot(startFxEvent, pos);
        }
    }
    
    [Server]
    public void Initialize(UnitAvatar caster, UnitAvatar target, float amplified = 1.0f)
    {
        Target = target;
        Amplified = amplified;
        buffTimer.time = defaultDuration;

        if (caster && ignoreDurationBonus == false)
        {
            // The bonus is a percentage of the base: 5 s with a BuffDuration stat of 20 gives 5 +
            // 5 * 20 / 100 = 6 s.
            buffTimer.time += (buffTimer.time * caster.GetCustomStat(ECustomStat.BuffDuration)) / 100f;
        }
        
        CurrentStack = 1;

        InitializeInner(target, amplified);
        
        // Spawned only after all fields are set, so the Target SyncVar already holds the target
        // when clients start.
        NetworkServer.Spawn(base.gameObject);
    }
    
    protected virtual void InitializeInner(UnitAvatar target, float amplified)
    {
    }
    
    [Server]
    public void Destroy()
    {
        // Order matters: IsEndBuff stops further end checks, the status is undone before subclass
        // cleanup and listeners run, and the network object is destroyed only after 0.5 s.
        IsEndBuff = true;

        RemoveStatus();
        DestroyInner();

        onDestroy?.Invoke(this);

        StartCoroutine(DestroyDelay(0.5f));
    }

    [Server]
    public void RequestEnd()
    {
        // Sets the timer far past any duration, so the next server Update ends the buff through
        // the normal path.
        buffTimer.SetTimer(9999.0f);
    }

    protected virtual void DestroyInner()
    {
    }

    protected void ApplyStatus()
    {
        // The flag makes apply and remove idempotent, so stacking and amplifying can remove and
        // reapply without doubling the effect.
        if (isStatusApplied == false)
        {
            isStatusApplied = true;

            ApplyStatusInner();
        }
    }

    protected virtual void ApplyStatusInner()
    {
    }

    protected void RemoveStatus()
    {
        if (isStatusApplied)
        {
            isStatusApplied = false;

            RemoveStatusInner();
        }
    }

    protected virtual void RemoveStatusInner()
    {
    }

    private IEnumerator DestroyDelay(float time = 0.1f)
    {
        yield return new WaitForSeconds(time);

        NetworkServer.Destroy(this.gameObject);
    }

    public virtual void AddStack(UnitAvatar caster)
    {
        // The duration is recalculated with the new caster's bonus on every stack, even at max
        // stacks. Elapsed time is reset only when renewDurationOnStacked is set.
        buffTimer.time = defaultDuration;

        if (caster && ignoreDurationBonus == false)
        {
            buffTimer.time += (buffTimer.time * caster.GetCustomStat(ECustomStat.BuffDuration)) / 100f;
        }

        if (renewDurationOnStacked)
        {
            buffTimer.SetTimer(0.0f);
        }
        
        if (CurrentStack >= MaxStackCount)
        {
            return;
        }

        // The status is removed and reapplied around the increment, so subclasses recompute their
        // effect for the new stack count.
        RemoveStatus();
        CurrentStack += 1;
        ApplyStatus();

        // The HUD is updated immediately rather than waiting for the next OnUpdate_Server.
        Target.SetEffectHUDFillAmount(GetBuffHUDID(), BuffTimerRatio);
        Target.SetEffectHUDValue(GetBuffHUDID(), CurrentStack.ToString());
    }

    public virtual void Amplify(float amplify)
    {
        // Same remove-then-apply pattern, so the subclass effect is rebuilt with the new
        // amplification.
        RemoveStatus();
        this.Amplified = amplify;
        ApplyStatus();
    }

    private bool isStatusApplied;
    [SyncVar]
    public UnitAvatar Target;

    /// <summary>
    /// Invoked on the server from Destroy, after the status is removed, with this buff as its
    /// argument.
    /// </summary>
    public System.Action<CharacterBuff> onDestroy;
}
