/*
 * Drives a networked tentacle enemy that emerges, makes melee or ranged attacks, and plays an "IN"
 * animation when dead. The server calls MeleeAttack or RangeAttack. Each clears canAttack and
 * sends a ClientRpc, which raises a trigger that moves the main animator from IDLE into the attack
 * state and, when CombatManager allows it, spawns a warning line. The attack-animation callbacks
 * then run in order: BeginAttackAnimation freezes steering; CreateAttack or CreateRangeAttack
 * creates hits on the server only; EndAttackAnimation restores steering, re-enables attacks and
 * removes leftover warnings and collision. The fx and ground animators get their own transition
 * table that follows the main animator's state name.
 */
using Mirror;
using UnityEngine;

public class Unit_Tentacle : UnitAvatar
{
    //인스펙터에서 세팅
    [Header("Tentacle")]
    public Animator2D_SpriteRenderer groundAnimator;
    public Animator2D_SpriteRenderer fxAnimator;
    //range attack
    [Header("Range Attack")]
    public float firstBulletDestroyTime = 1f;
    /// <summary>
    /// Spawned once per ranged attack and four times by CreateOutBullet, always on the server.
    /// </summary>
    public FanaticFlameCreator flameCreatorPrefab;
    public float rangeAttackWarningTime = 1f;
    /// <summary>
    /// Kept so a later RPC, EndAttackAnimation or Update can despawn or forget the current ranged
    /// warning line.
    /// </summary>
    UI_AOEWarning_RangeAttackLine curRangeAttackWarningObject;
    Trigger rangeAttackTrigger = new Trigger();

    //melee attack
    [Header("Melee Attack")]
    public MeleeCollision meleeCollisionPrefab;
    /// <summary>
    /// Passed as the warning duration of the windmill melee warning line.
    /// </summary>
    public float meleeAttackWarningTime = 1f;
    public GameObject meleeFxPrefab;
    /// <summary>
    /// Set only on the server by CreateAttack, so EndAttackAnimation can destroy the hitbox even if
    /// the attack is cut short.
    /// </summary>
    MeleeCollision currentCollision;

    private bool isReady = false;
    /// <summary>
    /// True only after Ready has run and no attack is in progress; MeleeAttack and RangeAttack
    /// clear canAttack, and EndAttackAnimation sets it back.
    /// </summary>
    public bool CanAttack => isReady && canAttack;
    UI_AOEWarning_MeleeAttackLine_Windmill curMeleeAttackWarningObject;

    Trigger meleeAttackTrigger = new Trigger();


    //이 변수들은 도트로 세팅하지말고 변수에 직접 넣어서 세팅
    bool canAttack = true;

    //행동 세팅
    public override System.Collections.Generic.List<FSMTransitionMetadata> SetAnimationTransition()
    {
        System.Collections.Generic.List<FSMTransitionMetadata> customTransitionList = new System.Collections.Generic.List<FSMTransitionMetadata>();
        // Until Ready sets isReady, IDLE keeps sending the main animator into OUT.
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "OUT", new FSMTransitionCriteria(() => { return isReady == false; }), false));
        // The transitions with the trailing true flag are the unconditional returns to IDLE after
        // OUT and after each attack state.
        customTransitionList.Add(new FSMTransitionMetadata("OUT", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MELEEATTACK", new FSMTransitionCriteria(() => { return meleeAttackTrigger.IsTriggered(); }), false));
        customTransitionList.Add(new FSMTransitionMetadata("MELEEATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "RANGEATTACK", new FSMTransitionCriteria(() => { return rangeAttackTrigger.IsTriggered(); }), false));
        customTransitionList.Add(new FSMTransitionMetadata("RANGEATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        // The state-name check stops ANY from re-entering IN every frame once the dead unit is
        // already there.
        customTransitionList.Add(new FSMTransitionMetadata("ANY", "IN", new FSMTransitionCriteria(() => { return IsDead && TopdownActor.animator.CurrentStateName != "IN"; }), false));
        return customTransitionList;
    }

    protected override void Start()
    {
        // base.Start runs first, before the secondary animators get their transitions.
        base.Start();

        System.Collections.Generic.List<FSMTransitionMetadata> customTransitionList = new System.Collections.Generic.List<FSMTransitionMetadata>();
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "OUT", new FSMTransitionCriteria(() => { return isReady == false; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("OUT", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        // The secondary animators copy the main animator's current state instead of reading
        // meleeAttackTrigger themselves.
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "MELEEATTACK", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "MELEEATTACK"; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("MELEEATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        customTransitionList.Add(new FSMTransitionMetadata("IDLE", "RANGEATTACK", new FSMTransitionCriteria(() => { return TopdownActor.animator.CurrentStateName == "RANGEATTACK"; }), false));
        customTransitionList.Add(new FSMTransitionMetadata("RANGEATTACK", "IDLE", new FSMTransitionCriteria(() => { return true; }), true));
        customTransitionList.Add(new FSMTransitionMetadata("ANY", "IN", new FSMTransitionCriteria(() => { return IsDead && TopdownActor.animator.CurrentStateName != "IN"; }), false));

        // Both secondary animators share one list, so they switch states together.
        fxAnimator.SetTransition(customTransitionList);
        groundAnimator.SetTransition(customTransitionList);
    }

    protected override void Update()
    {
        base.Update();

        //warning object들은 비정상적인 경우를 대비해 처리 해줘도 좋다
        if (curMeleeAttackWarningObject && curMeleeAttackWarningObject.IsSpawned == false)
            curMeleeAttackWarningObject = null;
        if (curRangeAttackWarningObject && curRangeAttackWarningObject.IsSpawned == false)
            curRangeAttackWarningObject = null;
    }
    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Clearing both triggers keeps an attack that was requested but not yet entered from
        // starting after the cancel.
        rangeAttackTrigger.SetValue(false);
        meleeAttackTrigger.SetValue(false);
        // Running the end-of-attack cleanup resets steering and canAttack and removes any warning
        // lines or hitbox left behind.
        EndAttackAnimation();
    }

    public void MeleeAttack()
    {
        // Stays false until EndAttackAnimation, so CanAttack reports false for the whole attack.
        canAttack = false;
        RpcStartMeleeAttack();
    }
    [ClientRpc]
    public void RpcStartMeleeAttack()
    {
        // Runs on every client and raises the trigger that moves the main animator from IDLE to
        // MELEEATTACK.
        meleeAttackTrigger.SetValue(true);

        //애니메이션이 정상적으로 스킵되지 않는 경우를 대비해 만약 oject가 남아있다면 Despawn 시켜준다
        if (curMeleeAttackWarningObject)
        {
            curMeleeAttackWarningObject.Despawn();
            curMeleeAttackWarningObject = null;
        }
        // The warning is drawn when there is no CombatManager, or when it reports that warnings
        // for this unit are visible.
        if (CombatManager.Instance == null ||
            CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            //공격 공지 선을 위한 정보를 받아옴
            Vector2 size = meleeCollisionPrefab.GetSize(0);

            //선을 생성
            curMeleeAttackWarningObject = AOEWarningFactory.CreateAoe_MeleeAttackLine_Windmill(
                transform.position,
                size,
                0,
                warningSec: meleeAttackWarningTime,
                attackSec: 0.5f,
                color: AOEWarningFactory.HostileWarningColor);
        }



    }
    public void RangeAttack()
    {
        // Same flow as MeleeAttack, but the RPC raises the ranged trigger.
        canAttack = false;
        RpcStartRangeAttack();
    }
    [ClientRpc]
    public void RpcStartRangeAttack()
    {
        rangeAttackTrigger.SetValue(true);

        //애니메이션이 정상적으로 스킵되지 않는 경우를 대비해 만약 oject가 남아있다면 Despawn 시켜준다
        if (curRangeAttackWarningObject)
        {
            curRangeAttackWarningObject.Despawn();
            curRangeAttackWarningObject = null;
        }

        // Points from the tentacle to where it is looking; the warning line is drawn along this
        // direction.
        Vector2 toCurrentLookingPos = CurrentLookingPosition - (Vector2)transform.position;

        //guard
        if (CombatManager.Instance == null ||
            CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The line length is capped at 7 units, or at the look distance plus 1 if that is
            // shorter. For example, a target 3 units away gives 4, and a target 10 units away
            // gives 7.
            float distance = 7f;
            if (toCurrentLookingPos.magnitude + 1f < distance)
                distance = toCurrentLookingPos.magnitude + 1f;

            //RpcStartRangeAttack()는 클라에서 실행되기 때문에, 직접 빔을 생성하는게 아니라 공격 예고 오브젝트만 소환
            RaycastHit2D w = Physics2D.Raycast(transform.position, toCurrentLookingPos.normalized, distance, CombatManager.TileLayerMask);
            if (w)
                distance = w.distance;
            //공격 공지 선을 생성
            curRangeAttackWarningObject = AOEWarningFactory.CreateAoe_RangeAttackLine(
                transform.position,
                transform.position + (Vector3)(toCurrentLookingPos.normalized * distance),
                AOEWarningFactory.HostileWarningColor,
                rangeAttackWarningTime);
        }
    }

    public void BeginAttackAnimation()
    {
        // Stops the tentacle turning while it attacks; EndAttackAnimation sets steeringSpeed back
        // to 1.
        steeringSpeed = 0;
    }


    /// <summary>
    /// Shared end step for both attacks and for CancelCurrentAction. It restores steering and
    /// canAttack, then despawns or destroys whichever warning lines and hitbox still exist, nulling
    /// each reference.
    /// </summary>
    public void EndAttackAnimation()
    {
        steeringSpeed = 1;
        canAttack = true;
        if (curRangeAttackWarningObject)
        {
            curRangeAttackWarningObject.Despawn();
            curRangeAttackWarningObject = null;
        }

        if (curMeleeAttackWarningObject)
        {
            curMeleeAttackWarningObject.Despawn();
            curMeleeAttackWarningObject = null;
        }

        if (currentCollision)
        {
            currentCollision.DestroySelf(true);
            currentCollision = null;
        }

    }

    /// <summary>
    /// Camera shake and the hit effect play on every instance. The damaging MeleeCollision is
    /// created only on the server, centred on the tentacle's own position.
    /// </summary>
    public void CreateAttack()
    {
        Vector3 targetPosition = transform.position + new Vector3(0, 0);
        GameCamera.Instance.targetTracker.CreateCameraShaking(targetPosition, EShakeCameraType.Impact, Vector2.up * 0.1875f, 0.2f, 1);
        SpriteFx.Pool.Spawn(meleeFxPrefab, transform.position + Vector3.down * 0.0001f, null);

        if (!isServer) return;

        // Stored in currentCollision, so EndAttackAnimation can remove the hitbox later.
        currentCollision = MeleeCollision.Pool.Spawn(meleeCollisionPrefab.gameObject, targetPosition, false,
            EDamageFromType.DirectAttack, "BasicAttack", RequestStandardDamage(),
            25, 5, this, GetHostileFactionLayers(EDamageFromType.DirectAttack), 0, targetPosition, targetPosition);
    }

    public void CreateRangeAttack()
    {
        // Only the server creates the flame, which then reaches clients through
        // NetworkServer.Spawn.
        if (!isServer)
            return;

        Vector2 toCurrentLookingPos = CurrentLookingPosition - (Vector2)transform.position;

        // Parented under the tentacle's own parent, not the tentacle itself, so the flame doesn't
        // move with the unit.
        FanaticFlameCreator attack = Instantiate(flameCreatorPrefab, transform.position, Quaternion.identity, transform.parent);
        NetworkServer.Spawn(attack.gameObject);
        // moveDir and owner are assigned after NetworkServer.Spawn, on the server-side instance.
        attack.moveDir = toCurrentLookingPos.normalized;
        attack.owner = this;
    }

    //ready in 트리거에서 호출
    public void Ready() {
        // Once true, the IDLE-to-OUT transition no longer fires and CanAttack can become true.
        isReady = true;
    }

    //bullet 빼기
    public void CreateOutBullet()
    {
        // Runs only on the server. It spawns four flames that all start at the tentacle.
        if (!isServer) return;

        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                // j picks the sign, so each i gives a mirrored pair of angles.
                int dir = (j == 0) ? 1 : -1;

                FanaticFlameCreator attack = Instantiate(flameCreatorPrefab, transform.position, Quaternion.identity, transform.parent);
                NetworkServer.Spawn(attack.gameObject);
                attack.lifeTimer.time = firstBulletDestroyTime;
                // (45 + 90·i)·dir gives 45 and −45 for i = 0, and 135 and −135 for i = 1, which
                // are the four diagonal directions.
                attack.moveDir = BratavexUtility.GetVector3FromAngle((45f + 90f * i) * dir);
                attack.owner = this;
            }
        }
    }
}
