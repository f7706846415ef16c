/*
 * Drives a networked vampire bat with a basic attack, a homing bullet hell and a ring-shaped
 * ranged attack, plus HP steal and regeneration stats. The server starts an attack only from Idle,
 * by setting Networkstate. OnStateChanged then raises the matching trigger, which moves the
 * animator out of IDLE or MOVE. The animation callbacks split the work: clients draw warning lines
 * and swing effects, and the server spawns damage and returns state to Idle at the end.
 * CancelCurrentAction and OnRpcCancelCurrentAction reset the state, the bullet hell and steering.
 */
using Steamworks;

using System;

using UnityEngine;

using UnityEngine.Serialization;


using System.Collections.Generic;

using Mirror;

public class Unit_VampireBat : UnitAvatar
{
    /// <summary>
    /// Synced through the state SyncVar; each value except Idle maps to one animation trigger.
    /// </summary>
    public enum EState : int
    {
        Idle = 0,
        BasicAttack = 1,
        BulletHell = 2,
        RangedAttack = 3
    }

    [UnityEngine.HeaderAttribute("Steal HP")]
    public int hpStealAmount = 1500;
    public int hpRegenAmount = 200;
    public GameObject stealHPFxPrefab;

    //Basic Attack
    [UnityEngine.HeaderAttribute("Basic Attack")]
    public NewWeaponFireData basicAttackFireData;
    Trigger basicAttackTrigger = new Trigger();

    //Bullet Hell
    [UnityEngine.HeaderAttribute("Bullet Hell")]
    public GameObject bulletPrefab;
    Trigger bulletHellTrigger = new Trigger();
    bool bulletHellFiring = false;
    /// <summary>
    /// Sets the bullet hell firing rate: Update spawns a bullet each time this timer fires, every
    /// 0.08 seconds by default.
    /// </summary>
    public Timer bulletHellTimer = new Timer(0.08f);
    /// <summary>
    /// Set by BulletHell on the server; when it is null, Update stops firing.
    /// </summary>
    UnitAvatar bulletHellTarget;

    //Ranged Attack
    [UnityEngine.HeaderAttribute("Ranged Attack")]
    public GameObject rangedAttackBulletPrefab;
    Trigger rangedAttackTrigger = new Trigger();

    public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
    {
        System.Collections.Generic.List<FSMTransitionMetadata> customTransitionList = base.SetAnimationTransition();

        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(() => { return IsInputReceived; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() => { return !IsInputReceived; }), false));

        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK", new FSMTransitionCriteria(basicAttackTrigger.IsTriggered), false));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "BASICATTACK", new FSMTransitionCriteria(basicAttackTrigger.IsTriggered), false));
        customTransitionList.Add(new FSMTransitionMetadata("BASICATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "BULLETHELL", new FSMTransitionCriteria(bulletHellTrigger.IsTriggered), false));

        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "BULLETHELL", new FSMTransitionCriteria(bulletHellTrigger.IsTriggered), false));
        customTransitionList.Add(new FSMTransitionMetadata("BULLETHELL", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));

        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "RANGEDATTACK", new FSMTransitionCriteria(rangedAttackTrigger.IsTriggered), false));
        customTransitionList.Add(new FSMTransitionMetadata("MOVE", "RANGEDATTACK", new FSMTransitionCriteria(rangedAttackTrigger.IsTriggered), false));
        customTransitionList.Add(new FSMTransitionMetadata("RANGEDATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        

        return customTransitionList;
    }

    

    protected override void Awake()
    {
        base.Awake();

        // Unsubscribed again in OnDestroy, so the handler doesn't outlive the bat.
        OnAttackUnit += CreateHPStealFx;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // These stats are added on the server only.
        AddCustomStat(ECustomStat.HPRegen, hpRegenAmount);
        AddCustomStat(ECustomStat.HPSteal, hpStealAmount);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnAttackUnit -= CreateHPStealFx;
    }

    protected override void Update()
    {
        base.Update();

        // Fires only on the server, between StartBulletHellAnimation and StopBulletHellAnimation,
        // while a target exists.
        if (isServer && bulletHellFiring && bulletHellTarget && bulletHellTimer.Update(Time.deltaTime))
        {
            // Each bullet deals half the standard damage. It heads for a random point within 3
            // units of the bat, and its homing point is a random spot within 3 units of the
            // target.
            Bullet.Pool.Spawn(bulletPrefab, transform.position, false,
                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.5f,
                0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, transform.position, transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 3)
                .HomingTargetPos = bulletHellTarget.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 3;
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Assigned directly, not through Networkstate, so no trigger is raised locally, which Idle
        // would not raise anyway.
        state = EState.Idle;
        bulletHellFiring = false;
        bulletHellTarget = null;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        steeringSpeed = 1;
        // Lets a basic attack that was raised but not yet entered be dropped on the client.
        basicAttackTrigger.SetValue(false);
    }

    [SyncVar(hook = nameof(OnStateChanged))] public EState state;
    /// <summary>
    /// Runs OnStateChanged right away on the side that assigns the value, but only when the value
    /// actually changes.
    /// </summary>
    public EState Networkstate { get => state; set { EState old = state; state = value; if (old != value) OnStateChanged(old, value); } }
    private void OnStateChanged(EState oldState, EState newState)
    {
        // Idle raises no trigger, so returning to Idle only ends the attack states through their
        // own IDLE transitions.
        if (newState == EState.BasicAttack)
            basicAttackTrigger.SetValue(true);
        else if (newState == EState.BulletHell)
            bulletHellTrigger.SetValue(true);
        else if (newState == EState.RangedAttack)
            rangedAttackTrigger.SetValue(true);
    }

    //BasicAttack
    [Server]
    public void BasicAttack()
    {

        // All three attack entry points ignore calls unless the bat is Idle, so attacks can't
        // overlap.
        if (state != EState.Idle)
            return;

        Networkstate = EState.BasicAttack;
    }

    public void BeginBasicAttackAnimation()
    {
        if (isClient)
        {
            // Stops the bat turning during the wind-up; the server restores steering in
            // EndBasicAttackAnimation.
            steeringSpeed = 0;
            if (CombatManager.Instance == null ||
                CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                // The warning is sized from the fire data. Width is the projectile width; length
                // is the dash distance plus half the projectile height. For example, a dash of 2
                // and a 1×1 projectile give 1×2.5.
                Vector2 size = new Vector2(0, basicAttackFireData.CalculateAttackDashDistance());
                float Angle = BratavexUtility.GetAngle(CurrentLookingPosition, transform.position);

                Vector2 projectileSize = basicAttackFireData.GetProjectileSize(Angle);
                size.x += projectileSize.x;
                size.y += projectileSize.y * 0.5f;

                AOEWarningFactory.CreateAoe_MeleeAttackLine(transform.position, size, Angle, 0.5f, 0.1f, AOEWarningFactory.HostileWarningColor);
            }
           
        }
    }

    public void FireBasicAttackAnimation()
    {

        if (isServer)
        {
            // Only the server creates the damaging attack; every client plays the swing effect
            // turned toward the look direction.
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(),"BasitAttack", false, this, transform.position, CurrentLookingPosition);
        }

        if (isClient)
        {

            float Angle = BratavexUtility.GetAngleFromVector(CurrentLookingPosition - (Vector2)transform.position);
            basicAttackFireData.CreateSwingFx(false, transform, transform.position, new Vector3(0, 0, Angle));
        }
    }

    public void EndBasicAttackAnimation()
    {
        if (isServer)
        {
            steeringSpeed = 1;
            // Going back to Idle lets the next BasicAttack, BulletHell or RangedAttack call go
            // through.
            state = EState.Idle;
        }
    }

    [Server]
    public void BulletHell(UnitAvatar target)
    {

        if (state != EState.Idle)
            return;

        // The state changes before the target is stored, but nothing fires until
        // StartBulletHellAnimation sets bulletHellFiring.
        Networkstate = EState.BulletHell;
        bulletHellTarget = target;
    }

    public void StartBulletHellAnimation()
    {
        if (isServer)
        {
            bulletHellFiring = true;
        }
    }

    public void StopBulletHellAnimation()
    {
        if (isServer)
        {
            bulletHellFiring = false;
        }
    }

    public void EndBulletHellAnimation()
    {
        if (isServer)
        {
            state = EState.Idle;
        }
    }

    [Server]
    public void RangedAttack()
    {
        if (state != EState.Idle)
            return;

        Networkstate = EState.RangedAttack;
    }

    public void BeginRangedAttackAnimation()
    {
        if (isClient)
        {

            steeringSpeed = 0;
            if (CombatManager.Instance == null ||
                CombatManager.Instance.CheckAttackWarningVisible(this))
            {
                // The ranged warning runs from the bat to the look position and lasts 0.5 seconds.
                AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, CurrentLookingPosition, AOEWarningFactory.HostileWarningColor, 0.5f);
            }
        }
    }

    public void FireRangedAttackAnimation()
    {
        if (isServer)
        {

            Vector2 toCurrentLookingPosition = CurrentLookingPosition - (Vector2)transform.position;

            // Spawns 16 bullets at 22.5° steps, which is 16 × 22.5 = 360°, on a circle of radius 1
            // around the bat. Each one heads 5 units along the same look direction, so they travel
            // as a parallel ring. Each deals 0.7 of the standard damage.
            for (int i = 0; i < 16; i++)
            {
                Vector2 spawnPosition = (Vector2)transform.position + BratavexUtility.GetVector2FromAngle(i * 22.5f) * 1;
                Bullet.Pool.Spawn(rangedAttackBulletPrefab, spawnPosition, false,
                EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.7f,
                0, 0, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0.25f, spawnPosition, spawnPosition + toCurrentLookingPosition.normalized * 5);

            }

        }
    }

    public void EndRangedAttackAnimation()
    {
        if (isServer)
        {
            steeringSpeed = 1;
            state = EState.Idle;
        }
    }

    /// <summary>
    /// Ignores its arguments and always spawns the effect at the bat's position.
    /// </summary>
    void CreateHPStealFx(UnitAvatar avatar, DamageInstance instance)
    {
        SpriteFx.Pool.Spawn(stealHPFxPrefab, transform.position, null);
    }



}
