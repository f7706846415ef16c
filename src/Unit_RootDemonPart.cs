/*
 * Runs one networked part of a boss that belongs to a parent Unit_RootDemon. The part fires a
 * line, point or laser pattern chosen by attackType, and switches between a closed, invulnerable
 * eye and an open eye that can be targeted. The server calls Attack, which raises an animation
 * trigger on clients. The animator then calls Anim_Attack to launch the pattern and Anim_AttackEnd
 * to free the part for the next attack. Damage that would kill the part instead marks it destroyed
 * and keeps hp at 0.01 until DieTruly. Raising trueDiePhase stops every running pattern and
 * removes warnings, while the synced isOpendEye and trueDiePhase drive the eye animators, body
 * shading and eye light in Update on every peer.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Unit_RootDemonPart : UnitAvatar
{
    public enum EAttackType
    {
        Line, Point, Laser
    }
    /// <summary>
    /// One pending line bullet. Update counts its startDelayTimer down, spawns the bullet once the
    /// timer completes, and then drops the entry.
    /// </summary>
    private class LineAttackData
    {
        public Vector2 startPosition;
        public int attackDir;
        public Timer startDelayTimer = new Timer(0f, false, false);
        public LineAttackData(Vector2 startPosition, int nextAttackDir, float startDelayTime)
        {
            this.startPosition = startPosition;
            this.attackDir = nextAttackDir;
            this.startDelayTimer.time = startDelayTime;
        }
    }
    /// <summary>
    /// Static scratch buffer shared by all instances for OverlapCircleNonAlloc, so the close-range
    /// strike sees at most 20 colliders per hit.
    /// </summary>
    private static Collider2D[] colliders = new Collider2D[20];



    /// <summary>
    /// Read by the APPEAR to IDLE transitions and notified in Anim_AppearEnd, so it must be set
    /// before the appear animation finishes.
    /// </summary>
    [Header("Root Demon Part"), SyncVar]
    public Unit_RootDemon parent;
    public EAttackType attackType;
    /// <summary>
    /// Set on every peer by RpcStartAttackAnimation and read by the body animator's transitions
    /// from IDLE and IDLE_DESTROYED into ATTACK.
    /// </summary>
    private Trigger attackAnimationTrigger = new Trigger();
    /// <summary>
    /// Last known target position, refreshed every frame while a target exists. The line and point
    /// patterns aim here once attackTarget is null.
    /// </summary>
    private Vector3 prevAttackTargetPosition = Vector3.zero;
    public float eyeLightScaleSpeedUp = 4f;
    public float eyeLightScaleSpeedDown = 2f;


    [Header("Tentacle")]
    public List<GameObject> tentacleBulletPrefabs = new List<GameObject>();


    [Header("Pattern : Line Attack")]
    public float lineBulletDamageRatio = 1f;
    /// <summary>
    /// The _DestroyedState counts replace the normal ones while isDestroyed is set.
    /// </summary>
    public int lineCount = 5;
    public int lineCount_DestroyedState = 3;
    public int lineBulletCount = 1;
    public float lineBulletInterval = 1f;
    /// <summary>
    /// Each line waits lineStartDelay plus a random extra between 0 and lineStarDelayError. With
    /// the defaults that is 1.5 to 2.1 seconds.
    /// </summary>
    public float lineStartDelay = 1.5f;
    public float lineStarDelayError = 0.6f;
    /// <summary>
    /// Vertical distance between neighbouring lines, in world units.
    /// </summary>
    public float lineSpacing = 2f;
    private List<LineAttackData> lineAttackDataList = new List<LineAttackData>();
    private List<UI_AOEWarning_RangeAttackLine> lineAttackWarnings = new List<UI_AOEWarning_RangeAttackLine>();


    [Header("Pattern : Point Attack")]
    public float pointBulletDamageRatio = 1f;
    public int pointCount = 5;
    public int pointCount_DestroyedState = 3;
    public float pointInterval = 1.5f;




    [Header("Pattern : Laser Attack")]
    public float laserBulletDamageRatio = 1f;
    public int laserRootCount = 1;
    /// <summary>
    /// Lasers spawned by this part, kept so the true-death hook can force them to end.
    /// </summary>
    private List<RootDemonLaserRoot> laserRootList = new List<RootDemonLaserRoot>();


    [Header("pattern : Too Closer To Target")]
    public float tooCloserToTargetBulletDamageRatio = .75f;
    /// <summary>
    /// The strike area is an ellipse: with the defaults rx is 5.5 and ry is 5.5 × 0.5 = 2.75.
    /// </summary>
    public float tooCloserToTargetRadius = 3.5f, tooCloserToTargetAttackRadius = 5.5f, tooCloserToTargetAttackRadius_yScale = .5f;
    /// <summary>
    /// Time between ToCloserAttack arming the strike and Update dealing its damage.
    /// </summary>
    public Timer tooCloserToTargetAttackDelayTimer = new Timer(1f);



    [SyncVar(hook = nameof(OnTrueDiePhaseChanged))]
    public int trueDiePhase;
    [SyncVar]
    public bool isDestroyed;
    [SyncVar]
    public bool hardPatternActivated;
    /// <summary>
    /// Calls the hook itself whenever the value changes, so the peer that sets the value runs the
    /// same cleanup that clients run when the SyncVar arrives.
    /// </summary>
    public int NetworktrueDiePhase { get => trueDiePhase; set { int old = trueDiePhase; trueDiePhase = value; if (old != value) OnTrueDiePhaseChanged(old, value); } }
    public bool NetworkisDestroyed { get => isDestroyed; set => isDestroyed = value; }
    /// <summary>
    /// Server-side guard that makes Attack ignore new calls until Anim_AttackEnd or
    /// CancelCurrentAction clears it.
    /// </summary>
    private bool isAttacking;
    private UnitAvatar attackTarget;
    private Coroutine currentPatternCoroutine;
    /// <summary>
    /// Corners of the arena. The code uses them as minimum and maximum bounds for line placement,
    /// point clamping and laser spawning, and they stay zero until SetBossZone is called.
    /// </summary>
    private Vector2 bossZone_lb, bossZone_rt;



    [Header("Eye")]
    public Animator2D_SpriteRenderer eyeAnimator; // 눈꺼풀 다루는 애니메이터
    public Animator2D_SpriteRenderer eyeCircleAnimator; // 우주의 눈 원형 안테나 다루는 애니메이터
    public GameObject openEyeFxPrefab;
    public WavingLight2D eyeLight;
    public SpriteRenderer darkBodyRenderer;

    [SyncVar]
    public bool isOpendEye = false;
    public bool NetworkisOpendEye { get => isOpendEye; set => isOpendEye = value; }
    public GameObject lineAttackBulletPrefab;
    public FMODUnity.StudioEventEmitter lineAttackSoundEvent;
    public RootDemonLaserRoot laserRootPrefab, laserRoot_DestroyedPrefab;
    public FMODUnity.StudioEventEmitter laserAttackSoundEvent;
    public GameObject tooCloserToTargetAttackFxPrefab;
    public FMODUnity.StudioEventEmitter tooCloserToTargetWarningSoundEvent, tooCloserToTargetAttackSoundEvent;

    private UI_AOEWarning_Ellipse tooCloserToTargetWarning;
    private bool isStartTooCloserToTargetAttack;


    [Header("Appear")]
    private bool isAppearAnimationRunning = false;


    // Properties
    public bool IsEyeOpened { get { return isOpendEye; } }
    public bool IsStartTooCloserToTargetAttack { get { return isStartTooCloserToTargetAttack; } }


    // Functions
    protected override void Awake()
    {
        base.Awake();
        // Hooks the lethal-damage check into server-side damage events, so the destroyed state is
        // entered only on the server.
        this.OnDamagedServerside += CheckDeadlyDamage;
    }
    public override void OnStartServer()
    {
        base.OnStartServer();


        // canBeTarget acts as a counter: it is lowered here and in CloseEye and raised in OpenEye.
        // The part therefore starts one step below its base value and each open and close pair
        // cancels out.
        this.NetworkcanBeTarget = (sbyte)(this.canBeTarget - 1);
        this.NetworkisOpendEye = false;
        this.StartInvulnerable(); // 기본적으로 무적 상태에서 시작
    }
    protected override void Start()
    {
        // After base setup the eyelid animator gets its own state machine: APPEAR while the appear
        // flag is set, opening and closing stages driven by isOpendEye, and DEAD from any state
        // once trueDiePhase is above zero.
        base.Start();

        // set animator transition
        eyeAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "APPEAR", new FSMTransitionCriteria(() => isAppearAnimationRunning), false)
            , new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() => parent && parent.IsAppeared), false)
            , new FSMTransitionMetadata("IDLE", "EYEOPENING", new FSMTransitionCriteria(() => isOpendEye), false)
            , new FSMTransitionMetadata("EYEOPENING", "EYESOPENED", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("EYESOPENED", "EYECLOSING", new FSMTransitionCriteria(() => !isOpendEye), false)
            , new FSMTransitionMetadata("EYECLOSING", "IDLE", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("ANY", "DEAD", new FSMTransitionCriteria(() => trueDiePhase > 0), false)
        });
        // The eye circle follows the same open and close cycle as the eyelid but has no APPEAR
        // state. Its opening and closing stages pass on unconditionally, so it tracks isOpendEye.
        eyeCircleAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "EYEOPENING", new FSMTransitionCriteria(() => isOpendEye), false)
            , new FSMTransitionMetadata("EYEOPENING", "EYESOPENED", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("EYESOPENED", "EYECLOSING", new FSMTransitionCriteria(() => !isOpendEye), false)
            , new FSMTransitionMetadata("EYECLOSING", "IDLE", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("ANY", "DEAD", new FSMTransitionCriteria(() => trueDiePhase > 0), false)
        });
    }
    /// <summary>
    /// Body transitions choose IDLE or IDLE_DESTROYED by isDestroyed. ATTACK is entered from either
    /// idle state by the trigger and returns to the idle state that matches isDestroyed, and DEAD
    /// can be reached from all three states once trueDiePhase is above zero.
    /// </summary>
    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        return new List<FSMTransitionMetadata>() {
            new FSMTransitionMetadata("IDLE", "APPEAR", new FSMTransitionCriteria(() => isAppearAnimationRunning), false)
            , new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() => true), true)
            , new FSMTransitionMetadata("APPEAR", "IDLE", new FSMTransitionCriteria(() => parent && parent.IsAppeared), false)
            , new FSMTransitionMetadata("IDLE", "IDLE_DESTROYED", new FSMTransitionCriteria(() => isDestroyed), false)
            , new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
            , new FSMTransitionMetadata("IDLE_DESTROYED", "ATTACK", new FSMTransitionCriteria(() => attackAnimationTrigger.IsTriggered()), false)
            , new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => !isDestroyed), true)
            , new FSMTransitionMetadata("ATTACK", "IDLE_DESTROYED", new FSMTransitionCriteria(() => isDestroyed), true)
            , new FSMTransitionMetadata("IDLE", "DEAD", new FSMTransitionCriteria(() => trueDiePhase > 0), false)
            , new FSMTransitionMetadata("IDLE_DESTROYED", "DEAD", new FSMTransitionCriteria(() => trueDiePhase > 0), false)
            , new FSMTransitionMetadata("ATTACK", "DEAD", new FSMTransitionCriteria(() => trueDiePhase > 0), false)
        };
    }
    /// <summary>
    /// Runs on every peer. The close-range strike is server only, the shading and light run
    /// everywhere, and the line queue is only filled on the server because LineAttack is reached
    /// through the server-only Anim_Attack.
    /// </summary>
    protected override void Update()
    {
        base.Update();


        // Keeps the fallback position current so patterns can still aim after the target reference
        // is cleared.
        if (attackTarget)
            prevAttackTargetPosition = attackTarget.transform.position;

        if (isServer)
        {
            // 다가온 타겟을 공격함
            if (isStartTooCloserToTargetAttack)
            {
                // Fires once when the armed delay completes. Until then
                // isStartTooCloserToTargetAttack stays true and ToCloserAttack ignores repeat
                // calls.
                if (tooCloserToTargetAttackDelayTimer.Update(Time.deltaTime))
                {
                    // The circle query is only a broad pass using the larger radius. The ellipse
                    // test below narrows the hits down.
                    int slimeAttackCount = Physics2D.OverlapCircleNonAlloc(transform.position, this.tooCloserToTargetAttackRadius, colliders, CombatManager.Topdown1FLayerMask);
                    for (int i = 0; i < slimeAttackCount; i++)
                    {
                        var delta = colliders[i].transform.position - transform.position;
                        float rx = this.tooCloserToTargetAttackRadius, ry = this.tooCloserToTargetAttackRadius * this.tooCloserToTargetAttackRadius_yScale;
                        // Standard ellipse test. With rx 5.5 and ry 2.75, an offset of (3, 2)
                        // gives 9/30.25 + 4/7.5625 ≈ 0.83, which is a hit. An offset of (0, 3)
                        // gives ≈ 1.19, which is a miss even though it lies inside the circle.
                        bool slimeAttackInRange = (delta.x * delta.x) / (rx * rx) + (delta.y * delta.y) / (ry * ry) <= 1f;
                        if (slimeAttackInRange)
                        {
                            // Colliders without a Hitbox, or whose hitbox has no combat behaviour,
                            // are skipped.
                            if (colliders[i].TryGetComponent(out Hitbox hitbox))
                            {
                                var combatBehaviour = hitbox.GetCombatBehaviour();
                                if (combatBehaviour)
                                {
                                    // Damage is the standard damage times the ratio, 0.75 by
                                    // default, and knockback points straight away from the part.
                                    var impact = DamageInstance.GetDamage(this, SkillName.BasicAttack, combatBehaviour.transform.position, GetHostileFactionLayers(), RequestStandardDamage() * tooCloserToTargetBulletDamageRatio
                                        , EDamageType.Projectile, EDamageFromType.DirectAttack, knockbackDirection: (combatBehaviour.transform.position - transform.position).normalized);

                                    combatBehaviour.ApplyDamage(impact);
                                }
                            }
                        }
                    }
                    
                    // Plays the strike effects on clients, then clears the flag and rewinds the
                    // timer so the next ToCloserAttack starts a full delay.
                    RpcTooCloserToTargetAttackEnd();
                    isStartTooCloserToTargetAttack = false;
                    tooCloserToTargetAttackDelayTimer.Ratio = 0f;
                }
            }
        }


        // The dark overlay fades out while the eye is open or the part is dying, and back to 0.75
        // alpha otherwise. At 10 per second a full 0.75 swing takes 0.075 seconds.
        if (isOpendEye || trueDiePhase > 0)
        {
            // 빛을 가리는 몸체의 불투명도에 관하여
            var cur = darkBodyRenderer.color;
            cur.a = Mathf.MoveTowards(cur.a, 0f, Time.deltaTime * 10f);
            darkBodyRenderer.color = cur;
        }
        else
        {
            // 빛을 가리는 몸체의 불투명도에 관하여
            var cur = darkBodyRenderer.color;
            cur.a = Mathf.MoveTowards(cur.a, 0.75f, Time.deltaTime * 10f);
            darkBodyRenderer.color = cur;
        }
        

        if (isOpendEye)
        {
            // The light grows at eyeLightScaleSpeedUp per second, capped at 1. With the default 4,
            // going from 0 to 1 takes 0.25 seconds.
            if (eyeLight.scaleMultiplier < 1f)
            {
                var lightScale = eyeLight.scaleMultiplier;
                lightScale += (Time.deltaTime * eyeLightScaleSpeedUp);
                if (lightScale > 1f)
                    lightScale = 1f;
                eyeLight.scaleMultiplier = lightScale;
            }
        }
        else
        {
            // Shrinks at eyeLightScaleSpeedDown per second, clamped at 0. With the default 2,
            // going from 1 to 0 takes 0.5 seconds.
            if(eyeLight.scaleMultiplier >= 0f)
            {
                var lightScale = eyeLight.scaleMultiplier;

                lightScale -= (Time.deltaTime * eyeLightScaleSpeedDown);

                if (lightScale < 0)
                    lightScale = 0;
                eyeLight.scaleMultiplier = lightScale;
            }
        }

        for (int i = 0; i < lineAttackDataList.Count; i++)
        {
            var lineAttackData = lineAttackDataList[i];
            if (lineAttackData.startDelayTimer.Update(Time.deltaTime))
            {
                // Adds up to 0.25 units of vertical jitter per bullet. endPosition lies five units
                // along attackDir and is passed to the pool together with the start.
                var startPosition = lineAttackData.startPosition + Vector2.up * Random.Range(-0.25f, 0.25f);
                var endPosition = startPosition + Vector2.right * lineAttackData.attackDir * 5f;

                var b = Bullet.Pool.Spawn(lineAttackBulletPrefab, startPosition, false, EDamageFromType.DirectAttack, SkillName.BasicAttack
                    , RequestStandardDamage() * lineBulletDamageRatio, 5, 5f, this, GetHostileFactionLayers(), 0f, startPosition, endPosition);


                // Decrementing i after removal keeps the loop from skipping the entry that shifts
                // into this slot.
                lineAttackDataList.RemoveAt(i--);
            }
        }
    }
    /// <summary>
    /// Runs on the first damage that brings hp to zero or below. It cancels the current action,
    /// marks the part destroyed, closes the eye (which restores invulnerability and lowers
    /// targetability) and puts hp back to 0.01 so the part stays alive. Later hits skip this
    /// because isDestroyed is already set.
    /// </summary>
    private void CheckDeadlyDamage(DamageInstance damage)
    {
        if (isDestroyed == false && this.hp <= 0f)
        {
            this.CancelCurrentAction();
            this.NetworkisDestroyed = true;
            this.CloseEye();
            this.Networkhp = 0.01f;
            // 원형 안테나 비활성화
            eyeCircleAnimator.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Server only. It lifts the invulnerability that CloseEye set, then calls Die with the
    /// Special_1 death type.
    /// </summary>
    public void DieTruly()
    {
        if (isServer == false) return;

        StopInvulnerable();

        this.Die(AvatarDeathType.Special_1);
    }
    /// <summary>
    /// Only values above zero act. The server stops the point coroutine, force-ends every laser,
    /// drops queued line bullets and cancels a pending close strike. Every peer then despawns its
    /// own warnings.
    /// </summary>
    private void OnTrueDiePhaseChanged(int oldValue, int newValue)
    {
        if (newValue > 0)
        {
            if(isServer)
            {
                if (currentPatternCoroutine != null)
                {
                    StopCoroutine(currentPatternCoroutine);
                    currentPatternCoroutine = null;
                }

                for (int i = 0; i < laserRootList.Count; i++)
                    laserRootList[i].ForcedEndLaser();
                laserRootList.Clear();

                lineAttackDataList.Clear();


                isStartTooCloserToTargetAttack = false;
            }

            for (int i = 0; i < lineAttackWarnings.Count; i++)
            {
                // Skips entries that are null or no longer spawned, so only live warnings are
                // despawned.
                if(lineAttackWarnings[i] != null && lineAttackWarnings[i].IsSpawned)
                    lineAttackWarnings[i].Despawn();
            }
            lineAttackWarnings.Clear();


            if(tooCloserToTargetWarning != null && tooCloserToTargetWarning.IsSpawned)
                tooCloserToTargetWarning.Despawn();
            tooCloserToTargetWarning = null;
        }
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Also clears isAttacking so a cancelled attack doesn't block the next Attack call.
        Anim_AttackEnd();

    }
    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();
    }
    /// <summary>
    /// Must be called before any pattern runs, since all three patterns read these bounds.
    /// </summary>
    public void SetBossZone(Vector2 lb, Vector2 rt)
    {
        this.bossZone_lb = lb;
        this.bossZone_rt = rt;
    }
    /// <summary>
    /// Server only. An already open eye is left alone unless firstSetup is true, in which case
    /// canBeTarget is raised again even when the eye is open.
    /// </summary>
    public void OpenEye(bool firstSetup = false)
    {
        if (!isServer)
            return;

        if (isOpendEye && firstSetup == false)
            return;
        
        NetworkcanBeTarget = (sbyte)(canBeTarget + 1);
        this.NetworkisOpendEye = true;


        StopInvulnerable();
    }
    /// <summary>
    /// Server only. It is a no-op when the eye is already closed, so canBeTarget is never lowered
    /// twice in a row by this method.
    /// </summary>
    public void CloseEye()
    {
        if (!isServer)
            return;

        if (!isOpendEye)
            return;

        NetworkcanBeTarget = (sbyte)(canBeTarget - 1);
        this.NetworkisOpendEye = false;



        StartInvulnerable();
    }
    [AnimatorEvent]
    public void Anim_CreateOpenEyeFx()
    {
        // Skips the effect once the part is destroyed.
        if (openEyeFxPrefab && isDestroyed == false)
            SpriteFx.Pool.Spawn(openEyeFxPrefab, eyeAnimator.transform.position + Vector3.down * .0001f);
    }
    /// <summary>
    /// Opens the eye for the death sequence without changing canBeTarget or invulnerability.
    /// </summary>
    public void OpenEye_DramaticDie()
    {
        if (!isServer)
            return;
        this.NetworkisOpendEye = true;
    }




    // combat mechanic
    public void Attack(UnitAvatar target)
    {
        // Server only. The call is dropped while a previous attack is still marked as running.
        if (!(isServer)) return;
        if (isAttacking)
            return;

        this.isAttacking = true;
        attackTarget = target;
        // The target must not be null here, because its position seeds the fallback used after the
        // reference is cleared.
        prevAttackTargetPosition = attackTarget.transform.position;

        RpcStartAttackAnimation();
    }
    [ClientRpc]
    public void RpcStartAttackAnimation()
    {
        attackAnimationTrigger.SetValue(true);
    }
    /// <summary>
    /// Animator event that launches the configured pattern. The point coroutine handle is stored so
    /// the true-death hook can stop it.
    /// </summary>
    public void Anim_Attack()
    {
        if (!(isServer)) return;

        switch(attackType)
        {
            case EAttackType.Line:
                LineAttack();
                break;
            case EAttackType.Point:
                currentPatternCoroutine = StartCoroutine(PointAttackCoroutine());
                break;
            case EAttackType.Laser:
                LaserAttack();
                break;
        }
    }
    public void Anim_AttackEnd()
    {
        if (!(isServer)) return;

        if (!isAttacking)
            return;
        this.isAttacking = false;
    }
    public void LineAttack()
    {
        // Example with 5 lines: offset is -((5-1)/2) = -2, so with spacing 2 the lines sit at y-4,
        // y-2, y, y+2 and y+4. With an even count such as 4, integer division gives offset -1, and
        // the band sits y-2 to y+4.
        int lineCountThisTime = isDestroyed ? this.lineCount_DestroyedState : this.lineCount;

        var targetPosition = attackTarget != null ? attackTarget.transform.position : prevAttackTargetPosition;
        float centerPositionY = targetPosition.y;


        int offset = -((lineCountThisTime - 1) / 2);
        float max = centerPositionY + lineSpacing * (lineCountThisTime - 1 + offset), min = centerPositionY + lineSpacing * (+offset);
        int additionalLineOffset = offset;
        // If the top line overshoots the zone by 1 with spacing 2, the shift is -1 - (int)0.5 =
        // -1, and the band moves down by one spacing.
        if(max > bossZone_rt.y)
        {
            // lineAttack 의 최대 높이가 보스 존 위쪽에 침범할 경우, 공격 라인을 아래쪽으로 내림
            var delta = max - bossZone_rt.y;
            additionalLineOffset += -1 + -(int)(delta / lineSpacing);
        }
        // When the band is taller than the zone, both corrections apply and partly cancel each
        // other.
        if (min < bossZone_lb.y)
        {
            // lineAttack 의 최솟 높이가 보스 존 아래쪽에 침범할 경우, 공격 라인을 위쪽으로 올림
            var delta = bossZone_lb.y - min;
            additionalLineOffset += 1 + (int)(delta / lineSpacing);
        }


        for (int i = 0; i < lineCountThisTime; i++)
        {
            // A sign of +1 starts one unit left of the zone and fires right. A sign of -1 starts
            // one unit right of the zone and fires left.
            int attackDir = BratavexUtility.GetRandomSign();
            Vector2 startPosition = new Vector2(attackDir == 1 ? (bossZone_lb.x - 1f) : (bossZone_rt.x + 1f)
                , targetPosition.y + lineSpacing * (i + additionalLineOffset));


            // 줄 공격
            float nextStartDelay = lineStartDelay + Random.Range(0, lineStarDelayError);
            // Every bullet in a line shares the same random delay and is spaced by
            // lineBulletInterval. The hard pattern adds one bullet, so the defaults give bullets
            // at d and d + 1 seconds.
            int bulletCountThisTime = lineBulletCount;
            if (hardPatternActivated)
                bulletCountThisTime++;
            for (int j = 0; j < bulletCountThisTime; j++)
            {
                var l = new LineAttackData(startPosition, attackDir, nextStartDelay + lineBulletInterval * j);
                lineAttackDataList.Add(l);
            }
            
            // One warning per line, sent to clients together with the line's sound.
            RpcCreateLineAttackWarning(startPosition, attackDir);
        }
        // Clearing the target does not affect the queued bullets, which only use the stored
        // positions.
        attackTarget = null;
    }
    [ClientRpc]
    private void RpcCreateLineAttackWarning(Vector2 startPosition, int attackDir)
    {
        // Shows the warning when there is no CombatManager or when the manager allows it. The
        // sound plays either way.
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var endPosition = startPosition + Vector2.right * attackDir * 26;

            var aoeWarning = AOEWarningFactory.CreateAoe_RangeAttackLine(startPosition, endPosition, AOEWarningFactory.HostileWarningColor);

            // Kept so the true-death hook can despawn warnings that are still showing.
            this.lineAttackWarnings.Add(aoeWarning);
        }

        if (lineAttackSoundEvent)
            lineAttackSoundEvent.Play();
    }
    private IEnumerator PointAttackCoroutine()
    {
        // With the hard pattern on, volleys 0, 3, 6 and so on get a second bullet, so 5 volleys
        // give the extra bullet at volleys 0 and 3.
        int attackCount = isDestroyed ? this.pointCount_DestroyedState : this.pointCount;
        for (int i = 0; i < attackCount; i++)
        {
            bool hardPattern = false;
            if (this.hardPatternActivated)
            {
                hardPattern = (i % 3 == 0);
            }

            int bulletCountThisTime = 1;
            if (hardPattern)
            {
                bulletCountThisTime++;
            }


            for (int j = 0; j < bulletCountThisTime; j++)
            {
                // The first bullet lands within 0.25 units of the target.
                var targetPoint = (attackTarget != null ? attackTarget.transform.position : prevAttackTargetPosition) + (Vector3)(Random.insideUnitCircle * .25f);

                if (j == 1)
                {
                    // The second bullet is pushed 2 to 3 units in a random direction, then clamped
                    // into the boss zone.
                    targetPoint += (Vector3)Random.insideUnitCircle.normalized * UnityEngine.Random.Range(2f, 3f);
                    targetPoint.x = Mathf.Clamp(targetPoint.x, this.bossZone_lb.x, this.bossZone_rt.x);
                    targetPoint.y = Mathf.Clamp(targetPoint.y, this.bossZone_lb.y, this.bossZone_rt.y);
                }

                // Picks a random tentacle prefab, so the list needs at least one entry.
                var b = Bullet.Pool.Spawn(tentacleBulletPrefabs[Random.Range(0, tentacleBulletPrefabs.Count)], targetPoint, false, EDamageFromType.DirectAttack, SkillName.BasicAttack
                    , RequestStandardDamage() * pointBulletDamageRatio, 25, 5f, this, GetHostileFactionLayers(), 0f, targetPoint, targetPoint);
            }
            
            // Checked after a volley is fired and before the wait, so a lost or dead target ends
            // the pattern without further delay.
            if (attackTarget == null || attackTarget.IsDead)
                break;
            yield return new WaitForSeconds(pointInterval);
        }
        currentPatternCoroutine = null;
        attackTarget = null;
    }
    public void LaserAttack()
    {
        var laserRootPrefab = isDestroyed ? this.laserRoot_DestroyedPrefab : this.laserRootPrefab;

        // Lasers spawn around the zone centre. The angle is between 30 and 150 degrees and is
        // negated on a random sign, then the offset is squashed to 0.4 vertically and scaled by a
        // quarter of the zone width. A zone 20 wide gives a reach of 5 horizontally and 2
        // vertically.
        Vector2 origin = (this.bossZone_lb + this.bossZone_rt) / 2;
        Vector2 delta = this.bossZone_rt - this.bossZone_lb;
        for (int i = 0; i < laserRootCount; i++)
        {
            int sign = BratavexUtility.GetRandomSign();
            var startPosition = origin + (Vector2)BratavexUtility.GetVector3FromAngle(Random.Range(30f, 150f) * sign) * new Vector2(1, .4f) * delta.x * .25f;
            
            // The destroyed state swaps in a different laser prefab.
            var spawnedLaserRoot = Instantiate(laserRootPrefab, startPosition, Quaternion.identity);
            NetworkServer.Spawn(spawnedLaserRoot.gameObject);
            spawnedLaserRoot.SetOwner(this, laserBulletDamageRatio);
            spawnedLaserRoot.SetHardPatternActivated(this.hardPatternActivated);
            laserRootList.Add(spawnedLaserRoot);
        }

        RpcCreateLaserAttack();
    }
    [ClientRpc]
    void RpcCreateLaserAttack()
    {
        if (laserAttackSoundEvent)
            laserAttackSoundEvent.Play();
    }
    /// <summary>
    /// Server only. It arms the close-range strike that Update fires once
    /// tooCloserToTargetAttackDelayTimer completes, and ignores calls while a strike is pending.
    /// </summary>
    public void ToCloserAttack()
    {
        if (isServer == false)
            return;
        if (isStartTooCloserToTargetAttack)
            return;

        isStartTooCloserToTargetAttack = true;
        this.tooCloserToTargetAttackDelayTimer.Ratio = 0f;
        RpcCreateTooCloserToTargetWarning();
    }
    [ClientRpc]
    void RpcCreateTooCloserToTargetWarning()
    {
        // Replaces any earlier warning before creating a new one.
        if (tooCloserToTargetWarning && tooCloserToTargetWarning.IsSpawned)
            tooCloserToTargetWarning.Despawn();

        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The warning ellipse uses a fixed 3.5 and lasts half a second less than the strike
            // delay, which is 0.5 seconds with the default 1.
            if (AOEWarningFactory.CreateAoe_Ellipse(transform.position, transform.position, AOEWarningFactory.HostileWarningColor, 3.5f, tooCloserToTargetAttackDelayTimer.time - 0.5f) is UI_AOEWarning_Ellipse a)
            {
                this.tooCloserToTargetWarning = a;

                a.SetCustomMode("180");
            }
        }

        if (tooCloserToTargetWarningSoundEvent)
            tooCloserToTargetWarningSoundEvent.Play();
    }
    [ClientRpc]
    void RpcTooCloserToTargetAttackEnd()
    {
        if (tooCloserToTargetAttackSoundEvent)
            tooCloserToTargetAttackSoundEvent.Play();

        if (tooCloserToTargetAttackFxPrefab)
            SpriteFx.Pool.Spawn(tooCloserToTargetAttackFxPrefab, this.transform.position);

        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        GameCamera.Instance.targetTracker.CreateCameraShaking(this.transform.position, EShakeCameraType.Impact, Vector2.up * .6f, .5f, 1f);
    }





    // Appear
    public void Appear()
    {
        // Server only. Clients set the appear flag, and the animators then move from IDLE to
        // APPEAR.
        if(isServer)
            RpcAppearTrigger();
    }
    [ClientRpc]
    void RpcAppearTrigger()
    {
        isAppearAnimationRunning = true;
    }
    public void SkipAppear()
    {
        // Server only. It clears the appear flag on clients and, as the existing comment notes,
        // closes the eye straight away.
        if(isServer)
        {
            RpcSkipAppear();
            NetworkisOpendEye = false;  // 눈 바로 감김
        }
    }
    [ClientRpc]
    void RpcSkipAppear()
    {
        isAppearAnimationRunning = false;
    }
    [AnimatorEvent]
    public void Anim_AppearShout()
    {
        GameCamera.Instance.radialDistortion.Play(transform.position, RadialDistortion.Type.Weak);
        GameCamera.Instance.targetTracker.CreateCameraShaking(this.transform.position, EShakeCameraType.Continous, new Vector2(.0625f, .0625f), .2f, 1f);
    }
    [AnimatorEvent]
    public void Anim_AppearEyeOpen()
    {
        // Opens the eye through the SyncVar only, leaving canBeTarget and invulnerability
        // unchanged.
        if (!isServer)
            return;
        this.NetworkisOpendEye = true;
    }
    [AnimatorEvent]
    public void Anim_AppearEyeClose()
    {
        if (!isServer)
            return;
    }
    [AnimatorEvent]
    public void Anim_AppearEnd()
    {
        // Only the server notifies the parent, but every peer clears its own appear flag.
        if (isServer)
            parent.AppearEndSignal();
        isAppearAnimationRunning = false;
    }
    [AnimatorEvent]
    public void Anim_DieCameraShaking()
    {
        // Impact shake at the part, fired from the death animation.
        GameCamera.Instance.targetTracker.CreateCameraShaking(this.transform.position, EShakeCameraType.Impact, new Vector2(1, 1) * .5f, .2f, 1f);
    }
}
