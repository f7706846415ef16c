using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// One of the armadillo golem's two hands, which the golem (its parent) moves on the server. It
/// glides to the point SetMove gives, following its stomp target while it does; StompUp raises it,
/// ShowStompWarning fixes its spot and marks it, and StompDown slams it down with a blast where it
/// lands. FireShockwave throws a ring of bullets from it; between LaserFire and LaserEnd it fires a
/// laser across the arena toward the other side, once every laserIntervalTimer; a ring or a laser
/// pattern hits each target once. A hit on a hand strikes the golem.
/// </summary>
public class Unit_ArmadilloGolem_Hand : UnitAvatar
{
    public enum EHandSide
    {
        Left,
        Right,
    }

    public EHandSide handSide;
    public bool hardPatternActivated;
    [HideInInspector]
    public Unit_ArmadilloGolem parent;

    public GameObject stompBulletPrefab;
    public float stompRadius = 1.5f;
    public GameObject shockwaveBulletPrefab;
    public int shockwaveBulletCount = 12;
    public GameObject laserPrefab;
    public float laserLength = 16f;
    public Timer laserIntervalTimer = new Timer(0.3f);

    private Vector3 moveDestination;
    private float moveMultiplier = 1f;
    private bool isMoving;
    private Transform stompTarget;
    private float followTime;
    private bool isRaised;
    private bool isLaserFiring;
    /// <summary>What one ring of shockwave bullets, or one laser pattern, has hit: each target is hit once.</summary>
    private readonly List<CombatBehaviour> shockwaveHitTargets = new List<CombatBehaviour>();
    private readonly List<CombatBehaviour> laserHitTargets = new List<CombatBehaviour>();

    protected override void Update()
    {
        base.Update();
        if (!isServer)
        {
            return;
        }

        if (stompTarget && followTime > 0f)
        {
            followTime -= Time.deltaTime;
            moveDestination = stompTarget.position;
            isMoving = true;
        }
        if (isMoving)
        {
            transform.position = Vector3.MoveTowards(transform.position, moveDestination, moveSpeed * moveMultiplier * Time.deltaTime);
            isMoving = transform.position != moveDestination;
        }
        if (isLaserFiring && laserIntervalTimer.Update(Time.deltaTime))
        {
            Vector3 dir = handSide == EHandSide.Left ? Vector3.right : Vector3.left;
            Bullet.Pool.Spawn(laserPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 1, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, transform.position, transform.position + dir * laserLength, laserHitTargets);
        }
    }

    /// <summary>A hit on the hand is a hit on the golem, while the hand can be targeted.</summary>
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        if (canBeTarget <= 0)
        {
            return base.ApplyDamage(instance);
        }
        return parent.ApplyDamage(instance);
    }

    public void SetMove(Vector3 destination, float speedMultiplier)
    {
        moveDestination = destination;
        moveMultiplier = speedMultiplier;
        isMoving = true;
    }

    public void StopMove()
    {
        isMoving = false;
        stompTarget = null;
    }

    /// <summary>Raises the hand; with a target it follows it for followTime (by default until its warning).</summary>
    public void StompUp(Transform target, float followTime = float.PositiveInfinity)
    {
        isRaised = true;
        stompTarget = target;
        this.followTime = followTime;
    }

    public void SetStompTarget(Transform target)
    {
        stompTarget = target;
    }

    /// <summary>The hand stops following and its landing spot is marked for time seconds.</summary>
    public void ShowStompWarning(float time)
    {
        stompTarget = null;
        RpcShowStompWarning(transform.position, time);
    }

    [ClientRpc]
    private void RpcShowStompWarning(Vector3 position, float time)
    {
        AOEWarningFactory.CreateAoe_Circle(position, position, AOEWarningFactory.HostileWarningColor, stompRadius, time);
    }

    /// <summary>
    /// Slams the raised hand down: a blast hurts what stands under it and onStomp runs. A quiet
    /// one only lowers the hand.
    /// </summary>
    public void StompDown(Action onStomp, bool quiet)
    {
        if (!isRaised)
        {
            return;
        }
        isRaised = false;
        stompTarget = null;
        if (quiet)
        {
            return;
        }
        isMoving = false;
        Bullet.Pool.Spawn(stompBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 2, 4f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, transform.position, transform.position);
        onStomp?.Invoke();
    }

    /// <summary>A ring of shockwaveBulletCount bullets going out from the hand.</summary>
    public void FireShockwave()
    {
        shockwaveHitTargets.Clear();
        for (int i = 0; i < shockwaveBulletCount; i++)
        {
            Vector3 dir = BratavexUtility.GetVector3FromAngle(360f / shockwaveBulletCount * i);
            Bullet.Pool.Spawn(shockwaveBulletPrefab, transform.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage() * 0.5f, 0, 0f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, transform.position, transform.position + dir * 10f, shockwaveHitTargets);
        }
    }

    public void LaserReady()
    {
        isLaserFiring = false;
    }

    public void LaserFire()
    {
        isLaserFiring = true;
        laserHitTargets.Clear();
        laserIntervalTimer.Ratio = 1f;
    }

    public void LaserEnd()
    {
        isLaserFiring = false;
    }

    /// <summary>Stops whatever the hand does and lowers it where it is.</summary>
    public void Cancel()
    {
        StopMove();
        isRaised = false;
        isLaserFiring = false;
    }
}
