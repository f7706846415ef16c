/*
 * Drives a demon whose attack is a single summon. The server-side Attack switches the synced state
 * from Idle to Attack, and the state hook then raises the attack animation trigger on every peer.
 * StartFireAnimation sets fireBulletPhase to 1, after which Update summons one minion and waits on
 * attackWaitingTimer before going back to Idle. The minion takes on this unit's floor HP bonus and
 * damage reduction and loses health over time. CancelCurrentAction can reset all of this state at
 * any point.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Unit_PoisonDemon : UnitAvatar
{
    public enum EState
    {
        Idle,
        Moving,
        Attack,
    }

    /// <summary>
    /// Clients run the hook when the server changes currentState, and it raises
    /// attackAnimationTrigger on entry to Attack so the ATTACK animation starts on every peer.
    /// </summary>
    [SyncVar(hook = nameof(OnStateChanged))]
    public EState currentState;
    public EState NetworkcurrentState
    {
        get => currentState;
        set
        {
            EState old = currentState;
            currentState = value;
            if (old != value) OnStateChanged(old, value);
        }
    }
    public Trigger attackAnimationTrigger = new Trigger();
    public Timer fireBulletTimer = new Timer(0.064f);
    public Timer attackWaitingTimer = new Timer(1f);
    /// <summary>
    /// Holds 0 until StartFireAnimation sets it to 1, and Update acts only in phase 1.
    /// </summary>
    public int fireBulletPhase;

    [Header("Summon")]
    public GameObject summonAvatarPrefab;
    public GameObject summonFxPrefab;
    /// <summary>
    /// Stops a second summon within one attack, and both Attack and CancelCurrentAction clear it.
    /// </summary>
    bool summoned;

    [Header("Attack")]
    public GameObject bulletPrefab;
    public Vector2 attackSize = new Vector2(3f, 2f);

    [Header("공격 경고")]
    UI_AOEWarning_MeleeAttackLine_Windmill attackWarningObject;

    protected override void Update()
    {
        base.Update();

        // Only the server moves the attack forward, and only once the fire point has set phase 1.
        if(isServer && currentState == EState.Attack && fireBulletPhase == 1)
        {
            if(!summoned)
            {
                SummonAvatar();

                summoned = true;
            }

            // The unit stays in Attack until the timer reports done, which holds the ATTACKING
            // animation, and switching to Idle lets ATTACKING move on to ATTACK_END; resetting the
            // phase stops this block from running again.
            if(attackWaitingTimer.Update(Time.deltaTime))
            {
                currentState = EState.Idle;
                fireBulletPhase = 0;
            }
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        currentState = EState.Idle;
        fireBulletPhase = 0;
        summoned = false;
        // Timers are reset so a later attack starts from a fresh wait.
        attackWaitingTimer.SetTimer(0f);

        fireBulletTimer.SetTimer(0f);

        // The warning is despawned only if it is still spawned, and the reference is dropped
        // either way.
        if(attackWarningObject)
        {
            if(attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }
            attackWarningObject = null;
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> dataList = base.SetAnimationTransition();

        dataList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered())));
        dataList.Add(new FSMTransitionMetadata("ATTACK", "ATTACKING", new FSMTransitionCriteria(() => true), true));
        // The animation leaves ATTACKING only when the server's state moves off Attack, so the
        // server's timer decides how long the attack pose lasts.
        dataList.Add(new FSMTransitionMetadata("ATTACKING", "ATTACK_END", new FSMTransitionCriteria(() => currentState != EState.Attack)));
        dataList.Add(new FSMTransitionMetadata("ATTACK_END", "IDLE", new FSMTransitionCriteria(() => true), true));

        return dataList;
    }

    [Server]
    public void SummonAvatar()
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_PoisonDemon::SummonAvatar()' called when server was not active");
            return;
        }
        if(summoned)
        {
            return;
        }

        GameObject avatarObj = Instantiate(summonAvatarPrefab, transform.position, Quaternion.identity);
        UnitAvatar avatar = avatarObj.GetComponent<UnitAvatar>();
        avatar.SetLeader(this, true);
        // Scaling happens only when a camera observer exists and its floor is found; otherwise the
        // minion keeps its prefab HP and gets no damage reduction.
        if(GameCamera.Instance && GameCamera.Instance.Observer)
        {
            string guid = GameCamera.Instance.Observer.currentFloorGuid;
            if(DungeonManager.Instance.generatedFloors.TryGetValue(guid, out var dungeonData))
            {
                StageEntity stage = DungeonManager.Instance.FindStage(dungeonData.stageName);
                avatar.AddMaxHp(stage.additionalHP, true);
                // The full heal comes after the max HP is raised, so the extra HP starts filled.
                avatar.HealPercent(100f, true);
                avatar.AddCustomStat(ECustomStat.DamageReduction, GetCustomStat(ECustomStat.DamageReduction));
            }
        }

        // Copies each of the five prevent-area slots that are active on this unit, so the minion
        // is held to the same areas.
        for(int i = 0;i < 5;++i)
        {
            if(TopdownRigidbody.isPreventPosition[i])
            {
                avatar.TopdownRigidbody.PreventPosition(i, TopdownRigidbody.preventAreaBottomLeft[i], TopdownRigidbody.preventAreaTopRight[i]);
            }
        }

        var unitAddon = avatarObj.AddComponent<UnitAddon_TimedHPDecay>();
        // For example, a MaxHp of 200 gives a decayHp of 1000; this is set before Spawn.
        unitAddon.decayHp = avatar.MaxHp * 5f;

        // Spawning comes after all setup so clients receive the minion fully configured.
        NetworkServer.Spawn(avatarObj);

        RpcCreateSummonFx(transform.position, 0.5f);
    }

    [ClientRpc]
    public void RpcCreateSummonFx(Vector2 pos, float height)
    {
        SpriteFx spriteFx = SpriteFx.Pool.Spawn(summonFxPrefab, pos);
        spriteFx.SetBodyYPos(height);
        spriteFx.SetBodyYPos(height);
    }

    [Server]
    public void Attack()
    {
        if(!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void Unit_PoisonDemon::Attack()' called when server was not active");
            return;
        }

        // Calls made during an attack are ignored because only Idle can start one.
        if(currentState != EState.Idle)
        {
            return;
        }

        NetworkcurrentState = EState.Attack;
        fireBulletPhase = 0;
        attackWaitingTimer.SetTimer(0f);
        summoned = false;
    }

    [ClientRpc]
    public void RpcCreateAoe()
    {
        // Any warning this peer still shows is removed before a new one is made.
        if(attackWarningObject)
        {
            if(attackWarningObject.IsSpawned)
            {
                attackWarningObject.Despawn();
            }
        }

        attackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(transform.position, attackSize, 0f, attackWaitingTimer.time, 0f, AOEWarningFactory.HostileWarningColor);
    }

    public void StartFireAnimation()
    {
        // A late call after a cancel cannot restart the summon, because the state is no longer
        // Attack.
        if(currentState != EState.Attack)
        {
            return;
        }

        fireBulletPhase = 1;
    }

    void OnStateChanged(EState oldState, EState newState)
    {
        currentState = newState;

        if(newState == EState.Attack)
        {
            attackAnimationTrigger.SetValue(true);
        }
    }
}
