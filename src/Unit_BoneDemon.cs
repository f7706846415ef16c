/*
 * A boss unit attacks in two phases: all state changes happen on the server, and clients get only
 * the visuals. FireBullet accepts a target only while the unit is idle, moves it to Attack and
 * makes every client play the attack animation and draw five warning lines. The animation's
 * FireAnimation event then fires the five-bullet fan on the server and switches to AttackNext.
 * Update then drops follow-up shells on a fixed interval until attackNextBulletCount ticks have
 * passed, and returns to Idle. A finished sequence and CancelCurrentAction are the only ways back
 * to Idle.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Unit_BoneDemon : UnitAvatar
{
    [Header("Animation")]
    [SyncVar]
    public EState                           state = EState.Idle;
    [Header("Bullet")]
    public GameObject                       bulletPrefab;
    public GameObject                       bulletFireFxPrefab;
    public Transform                        bulletSpawnPoint;
    /// <summary>
    /// Set by FireBullet; Update drops the first follow-up shell on this unit's position while the
    /// unit still exists.
    /// </summary>
    private UnitAvatar                      target;
    [Header("Attack Next Bullet")]
    public GameObject                       attackNextBulletPrefab;
    /// <summary>
    /// Number of interval ticks in the AttackNext phase. Each tick drops one shell near the boss,
    /// and the first tick also drops one on the target, so the default of 3 yields up to 4 shells.
    /// </summary>
    public int                              attackNextBulletCount     = 3;

    /// <summary>
    /// Set by RpcFireBullet and read by the IDLE and MOVE to ATTACK transitions.
    /// </summary>
    private Trigger                         fireBulletAnimationTrigger  = new Trigger();
    /// <summary>
    /// Advanced only while the server is in AttackNext, because the &amp;&amp; chain in Update
    /// stops before reaching the timer otherwise.
    /// </summary>
    private Timer                           attackNextBulletIntervalTimer = new Timer(0.4f);
    /// <summary>
    /// Counts ticks of the current AttackNext phase; zero marks the first tick, the one that also
    /// aims at the target.
    /// </summary>
    private int                             attackNextBulletCounter = 0;
    /// <summary>
    /// One list handed to all five fan bullets; FireBullet and CancelCurrentAction clear it, so
    /// each attack starts with it empty.
    /// </summary>
    private List<CombatBehaviour>           sharedTargets               = new List<CombatBehaviour>();


# region [Monobehaviour]
    protected override void Update()
    {
        base.Update();

        // Only the server spawns shells, and each tick starts its own coroutine, so shells from
        // consecutive ticks are in flight at the same time.
        if (isServer && state == EState.AttackNext && attackNextBulletIntervalTimer.Update(Time.deltaTime))
        {
            // 첫 발은 타겟 위치에도 떨구고, 나머지는 주변에 포탄을 떨굼
            if (target && attackNextBulletCounter == 0)
            {
                StartCoroutine(RemoteFireBulletCoroutineOnServer(target.transform.position));
            }

            // insideUnitCircle gives a point within radius 1; scaled by 6, it lands anywhere
            // within 6 units of the boss in the XY plane.
            StartCoroutine(RemoteFireBulletCoroutineOnServer(transform.position + (Vector3)Random.insideUnitCircle * 6f));

            // Pre-increment: with a count of 3, the third tick makes the counter 3, ends the phase
            // and resets the counter to 0 for the next attack.
            if (++attackNextBulletCounter >= attackNextBulletCount)
            {
                state = EState.Idle;
                attackNextBulletCounter = 0;
            }
        }
    }
# endregion

    /// <summary>
    /// IDLE and MOVE swap on whether movement by input is allowed. Either one enters ATTACK once
    /// the fire trigger is set, and ATTACK returns to IDLE with an always-true criterion.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        List<FSMTransitionMetadata> resultList = base.SetAnimationTransition();

        resultList.Add(new FSMTransitionMetadata("IDLE", "MOVE", new FSMTransitionCriteria(()=>
        {
            return IsAvailableMoveByInput;

        }), false));

        resultList.Add(new FSMTransitionMetadata("MOVE", "IDLE", new FSMTransitionCriteria(() =>
        {
            return !IsAvailableMoveByInput;

        }), false));

        resultList.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered), false));
        resultList.Add(new FSMTransitionMetadata("MOVE", "ATTACK", new FSMTransitionCriteria(fireBulletAnimationTrigger.IsTriggered), false));

        resultList.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() =>
        {
            return true;

        }), true));

        return resultList;
    }

# region [Override]
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        state = EState.Idle;
        attackNextBulletCounter = 0;
        sharedTargets.Clear();
    }

    /// <summary>
    /// RpcFireBullet sets steeringSpeed to zero on every client, so a cancelled attack restores it
    /// here, because EndAttackAnimation may never run.
    /// </summary>
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
        steeringSpeed = 1f;
    }
# endregion

# region [Action Behaviour]
    [Server]
    public void FireBullet(UnitAvatar target)
    {
        // Ignores requests during Attack or AttackNext, so a second call cannot restart the fan or
        // replace the target partway through the sequence.
        if (state != EState.Idle)
        {
            return;
        }

        this.target = target;
        state = EState.Attack;
        sharedTargets.Clear();

        RpcFireBullet();
    }

    /// <summary>
    /// Runs on every client: starts the attack animation, stops steering and shows the five bullet
    /// paths for 0.4 s.
    /// </summary>
    [ClientRpc]
    public void RpcFireBullet()
    {
        fireBulletAnimationTrigger.SetValue(true);
        steeringSpeed = 0f;

        // Uses the same five angles as FireAnimation (0, ±50 and ±120 degrees from the facing
        // direction), but the direction is scaled by 6 here and by 5 for the bullets' aim points.
        Vector3 fireDir = CurrentLookingPosition;

        float fireAngle = BratavexUtility.GetAngle(fireDir, bulletSpawnPoint.position);
        Vector3 endPoint = BratavexUtility.GetVector3FromAngle(fireAngle) * 6f;
        AOEWarningFactory.CreateAoe_RangeAttackLine(bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint, AOEWarningFactory.HostileWarningColor, 0.4f);

        Vector3 endPoint1 = BratavexUtility.GetVector3FromAngle(fireAngle + 50f) * 6f;
        AOEWarningFactory.CreateAoe_RangeAttackLine(bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint1, AOEWarningFactory.HostileWarningColor, 0.4f);

        Vector3 endPoint2 = BratavexUtility.GetVector3FromAngle(fireAngle - 50f) * 6f;
        AOEWarningFactory.CreateAoe_RangeAttackLine(bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint2, AOEWarningFactory.HostileWarningColor, 0.4f);

        Vector3 endPoint3 = BratavexUtility.GetVector3FromAngle(fireAngle + 120f) * 6f;
        AOEWarningFactory.CreateAoe_RangeAttackLine(bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint3, AOEWarningFactory.HostileWarningColor, 0.4f);

        Vector3 endPoint4 = BratavexUtility.GetVector3FromAngle(fireAngle - 120f) * 6f;
        AOEWarningFactory.CreateAoe_RangeAttackLine(bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint4, AOEWarningFactory.HostileWarningColor, 0.4f);
    }
# endregion

# region [Animation Event]
    /// <summary>
    /// Animation event on the attack clip; on a host, both branches run.
    /// </summary>
    public void FireAnimation()
    {
        if (isServer)
        {
            // Entering AttackNext here rather than in FireBullet makes the follow-up shells start
            // only after the fan has been fired.
            state = EState.AttackNext;
            Vector3 fireDir = CurrentLookingPosition;

            // The centre bullet aims straight at the looking position; the four side bullets aim
            // at points offset from the spawn point along rotated angles.
            Bullet.Pool.Spawn(bulletPrefab,
                             bulletSpawnPoint.position,
                             false,
                             EDamageFromType.DirectAttack,
                             "BasicAttack",
                             RequestStandardDamage(),
                             25,
                             1f,
                             this,
                             GetHostileFactionLayers(EDamageFromType.DirectAttack),
                             0f,
                             bulletSpawnPoint.position,
                             fireDir,
                             sharedTargets);

            // Example: a facing angle of 30 puts the side bullets at 80, -20, 150 and -90 degrees.
            float fireAngle = BratavexUtility.GetAngle(fireDir, bulletSpawnPoint.position);
            
            Vector3 endPoint1 = BratavexUtility.GetVector3FromAngle(fireAngle + 50f) * 5f;
            Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint1, sharedTargets);

            Vector3 endPoint2 = BratavexUtility.GetVector3FromAngle(fireAngle - 50f) * 5f;
            Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint2, sharedTargets);

            Vector3 endPoint3 = BratavexUtility.GetVector3FromAngle(fireAngle + 120f) * 5f;
            Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint3, sharedTargets);

            Vector3 endPoint4 = BratavexUtility.GetVector3FromAngle(fireAngle - 120f) * 5f;
            Bullet.Pool.Spawn(bulletPrefab, bulletSpawnPoint.position, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, bulletSpawnPoint.position, bulletSpawnPoint.position + endPoint4, sharedTargets);
        }
        
        if (isClient)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(bulletSpawnPoint.position, EShakeCameraType.Continous, new Vector2(0.2f, 0.2f), 0.2f, 1f);
            SpriteFx.Pool.Spawn(bulletFireFxPrefab, bulletSpawnPoint.position, null);
        }
    }

    /// <summary>
    /// Restores steering at the end of the clip; the state stays AttackNext so that Update can
    /// finish the shells.
    /// </summary>
    public void EndAttackAnimation()
    {
        steeringSpeed = 1f;
    }
# endregion

# region [Attack Next Bullet]
    /// <summary>
    /// Rolls an angle of 45 to 135 degrees with a random sign before the 0.2 s wait. It then spawns
    /// a shell 20 times that direction away from targetPosition, aimed back at it, so the shell
    /// travels in toward the point. Mathf.Sign returns 1 for 0, so a zero roll takes the positive
    /// side.
    /// </summary>
    public IEnumerator RemoteFireBulletCoroutineOnServer(Vector3 targetPosition)
    {
        float randomAngle = Random.Range(45f, 135f) * Mathf.Sign(Random.Range(-1f, 1f));
        RpcCreateRemoteFireWarning(targetPosition, randomAngle);
        yield return new WaitForSeconds(0.2f);

        Vector3 endPoint = BratavexUtility.GetVector3FromAngle(randomAngle) * 20f;
        Bullet.Pool.Spawn(attackNextBulletPrefab, targetPosition + endPoint, false, EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(), 25, 1f, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0f, targetPosition + endPoint, targetPosition);
    }

    [ClientRpc]
    private void RpcCreateRemoteFireWarning(Vector3 targetPosition, float angle)
    {
        Vector3 horizonEndPoint = BratavexUtility.GetVector3FromAngle(angle) * 30f;

        AOEWarningFactory.CreateAoe_MeleeAttackLine(targetPosition - (horizonEndPoint * 0.5f),
                                                    new Vector2(2.5f, 30f),
                                                    angle, 0.8f, 0.6f,
                                                    AOEWarningFactory.HostileWarningColor);
    }
# endregion

    /// <summary>
    /// Idle is the only state in which FireBullet starts an attack.
    /// </summary>
    public enum EState
    {
        Idle,
        Attack,     // 기본 공격 준비 상태
        AttackNext, // 탄 발사 중. attackNextBulletCount번 반복 후 Idle로 돌아감.
    }
}
