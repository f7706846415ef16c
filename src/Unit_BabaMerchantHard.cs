/*
 * Runs a boss's four attacks: a melee swing, a stomp, a five-beam rotating laser and a timed ice
 * spear. Server-only entry points move the synced state away from Idle. The state hook on each
 * machine then arms an animation trigger, and animation events fire the damage and later set the
 * state back to Idle on the server. The laser spins on the server through the synced laserAngle
 * and laserPhase, while clients rebuild and position the beam objects from those values. A shared
 * attackedList limits laser hits to one per target for about half a second.
 */
using FMODUnity;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Unit_BabaMerchantHard : UnitAvatar
{
    public enum EState
    {
        Idle,
        BasicAttack,
        Stomp,
        RotateLaser
    }

    /// <summary>
    /// Synced to clients; the hook turns each change into an animation trigger. The server only
    /// leaves Idle through the attack methods, and animation end events or the laser timer set it
    /// back.
    /// </summary>
    [SyncVar(hook = nameof(HookStateValue))]
    public EState state;
    public EState Networkstate { get => state; set { EState old = state; state = value; if (old != value) HookStateValue(old, value); } }
    [SyncVar]
    public bool battleMode;

    public Transform itemFxPoint;
    [Header("ItemFx")]
    public GameObject itemFxPrefab;

    private Trigger basicAttackTrigger = new Trigger();

    [Header("BasicAttack")]
    public NewWeaponFireData basicAttackFireData;
    public Animator2D_Basic weaponAnimator;
    private bool weaponLightOn;

    private Trigger stompTrigger = new Trigger();

    [Header("Stomp")]
    public NewWeaponFireData stompFireData;
    public EventReference stompSoundEvent;

    [Header("RotateLaser")]
    public Timer rotateLaserTimer = new Timer(4);
    private Trigger rotateLaserTrigger = new Trigger();
    public Transform laserPoint;
    public GameObject laserPrefab;
    /// <summary>
    /// Beam objects created per machine by HookLaserPhase. Their index matches the beam angle
    /// laserAngle + 72 * i.
    /// </summary>
    private List<GameObject> lasers = new List<GameObject>();
    /// <summary>
    /// Angular acceleration in degrees per second squared. For example, after 2 s in RotateLaser
    /// the speed is 17 * 2 = 34 degrees per second, and the 120 cap would take about 7 s to reach.
    /// </summary>
    public float laserSpeed = 17;
    public float maxLaserSpeed = 120;
    public float currentLaserSpeed = 0;

    public StudioEventEmitter rotateLaserSoundEvent;

    /// <summary>
    /// 1 while beams are live and dealing damage, 0 otherwise. Clients rebuild the beam objects in
    /// the hook when it changes.
    /// </summary>
    [SyncVar(hook = nameof(HookLaserPhase))]
    public int laserPhase;
    public int NetworklaserPhase { get => laserPhase; set { int old = laserPhase; laserPhase = value; if (old != value) HookLaserPhase(old, value); } }

    /// <summary>
    /// Current beam angle in degrees. Clients read the synced value every frame to place the beams.
    /// </summary>
    [SyncVar]
    public float laserAngle;
    /// <summary>
    /// A recent laser hit. timer holds the seconds since that target was damaged.
    /// </summary>
    public class Attacked
    {
        public float timer;
        public CombatBehaviour combatBehaviour;
    }
    public List<Attacked> attackedList = new List<Attacked>();
    /// <summary>
    /// Holds at most five overlap results, so a sixth collider inside the laser core is ignored for
    /// that frame.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[5];
    [Header("Spear")]
    public GameObject spearBulletPrefab;

    protected override void Start()
    {
        base.Start();
        var customTransition = new List<FSMTransitionMetadata>();
        customTransition.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK", new(() => weaponLightOn)));
        customTransition.Add(new FSMTransitionMetadata("BASICATTACK", "IDLE", new(() => weaponLightOn == false), true));
        // Lights up the weapon sprite while the BasicAttackWeaponOn/Off animation events keep
        // weaponLightOn set.
        weaponAnimator.SetTransition(customTransition);
    }

    protected override void Update()
    {
        base.Update();

        if (isServer)
        {
            if (state == EState.RotateLaser)
            {
                // Speed ramps up linearly until it reaches maxLaserSpeed. The angle then advances
                // by the current speed each frame.
                currentLaserSpeed += laserSpeed * Time.deltaTime;
                if (currentLaserSpeed > maxLaserSpeed)
                {
                    currentLaserSpeed = maxLaserSpeed;
                }

                laserAngle += currentLaserSpeed * Time.deltaTime;

                // When the timer expires, setting laserPhase to 0 removes the beams through the
                // hook. Setting state to Idle lets the ROTATELASER_LOOP animation move to
                // ROTATELASER_END, and the RPC gives clients their steering back.
                if(rotateLaserTimer.Update(Time.deltaTime))
                {
                    NetworklaserPhase = 0;
                    state = EState.Idle;
                    RpcEndRotateLaser();
                }
                
                // Damage only starts after the FireRotateLaserAnimation event sets phase 1, so the
                // wind-up before it is harmless.
                if(laserPhase == 1)
                {
                    // The laser core hurts anything within 0.6 units of laserPoint, at half
                    // standard damage.
                    int count = Physics2D.OverlapCircleNonAlloc(laserPoint.position, 0.6f, colliders);
                    for (int i = 0; i < count; i++)
                    {
                        Collider2D col = colliders[i];
                        Hitbox hitbox;
                        if(col.TryGetComponent(out hitbox))
                        {
                            var combatBehaviour = hitbox.GetCombatBehaviour();
                            if (combatBehaviour)
                            {
                                bool attacked = false;
                                // Any entry from either the core or a beam counts, so a target is
                                // damaged at most once per cooldown window whichever part touches
                                // it.
                                foreach (var att in attackedList)
                                {
                                    if (att.combatBehaviour == combatBehaviour)
                                    {
                                        attacked = true;
                                        break;
                                    }
                                }

                                if(!attacked)
                                {
                                    DamageInstance damageInstance = DamageInstance.GetDamage(
                                    this, "Laser", laserPoint.position, GetHostileFactionLayers(EDamageFromType.DirectAttack)
                                        , RequestStandardDamage() * 0.5f, EDamageType.Projectile, EDamageFromType.DirectAttack);

                                    combatBehaviour.ApplyDamage(damageInstance);
                                    attackedList.Add(new() { timer = 0, combatBehaviour = combatBehaviour});
                                }
                            }
                        }
                    }

                    // Five beams 72 degrees apart. Each is cast 20 units from 1.4 units out from
                    // the centre, against tiles and the Topdown1F layer.
                    for (int i = 0; i < 5; i++)
                    {
                        var dir = BratavexUtility.GetVector3FromAngle(laserAngle + 72 * i);

                        RaycastHit2D hit2D = Physics2D.Raycast(laserPoint.position + dir * 1.4f, dir, 20, CombatManager.TileLayerMask | CombatManager.Topdown1FLayerMask);

                        if (hit2D)
                        {
                            // Only a hit on the Topdown1F layer can deal damage. A tile hit just
                            // sets the beam end.
                            if (hit2D.collider.gameObject.layer == CombatManager.Topdown1FLayer)
                            {
                                if (hit2D.collider.TryGetComponent<Hitbox>(out var hitbox))
                                {
                                    var combatBehaviour = hitbox.GetCombatBehaviour();
                                    if (combatBehaviour)
                                    {
                                        bool attacked = false;
                                        foreach (var att in attackedList)
                                        {
                                            if (att.combatBehaviour == combatBehaviour)
                                            {
                                                attacked = true;
                                                break;
                                            }
                                        }

                                        if (!attacked)
                                        {
                                            DamageInstance damageInstance = DamageInstance.GetDamage(
                                            this, "Laser", hit2D.point, GetHostileFactionLayers(EDamageFromType.DirectAttack)
                                                , RequestStandardDamage() * 0.5f, EDamageType.Projectile, EDamageFromType.DirectAttack, dir);

                                            combatBehaviour.ApplyDamage(damageInstance);
                                            attackedList.Add(new() { timer = 0, combatBehaviour = combatBehaviour });
                                        }
                                        else
                                        {
                                            // A target that is already on cooldown, or a hitbox
                                            // with no combat behaviour, skips the end-point update
                                            // for this beam this frame.
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }

                            lasers[i].transform.position = hit2D.point;
                        }
                    }
                }
            }

            // Runs every server frame, even outside the laser state. Iterating backwards lets
            // entries be removed in place. An entry is dropped once its timer passes 0.5 s, and
            // the target can then be hit again.
            for(int i = attackedList.Count - 1; i >= 0; --i)
            {
                attackedList[i].timer += Time.deltaTime;
                if(attackedList[i].timer > 0.5f)
                {
                    attackedList.RemoveAt(i);
                }
            }
        }

        if(isClient)
        {
            if(lasers.Count > 0)
            {
                // With five beams the interval is 72 degrees. Each beam sits 1.4 units out from
                // laserPoint and is rotated to its own angle, matching the server's raycast
                // origins.
                float angleInterval = 360 / lasers.Count;
                for(int i = 0; i < lasers.Count; ++i)
                {
                    var angle = laserAngle + angleInterval * i;
                    var dir = BratavexUtility.GetVector3FromAngle(angle);
                    lasers[i].transform.position = laserPoint.position + dir * 1.4f;
                    lasers[i].transform.rotation = Quaternion.Euler(0, 0, angle);
                }
            }
        }
    }

    public override List<FSMTransitionMetadata> SetAnimationTransition()
    {
        var customTransition = base.SetAnimationTransition();
        // Before battle the boss idles in IDLE_NONBATTLE. Turning battleMode on plays
        // IDLE_STARTBATTLE once and then returns to IDLE.
        customTransition.Add(new FSMTransitionMetadata("IDLE", "IDLE_NONBATTLE", new(() => battleMode == false)));
        customTransition.Add(new FSMTransitionMetadata("IDLE_NONBATTLE", "IDLE_STARTBATTLE", new(() => battleMode == true)));
        customTransition.Add(new FSMTransitionMetadata("IDLE_STARTBATTLE", "IDLE", new(() => true), true));
        customTransition.Add(new FSMTransitionMetadata("IDLE", "MOVE", new(() => IsInputReceived)));
        customTransition.Add(new FSMTransitionMetadata("MOVE", "IDLE", new(() => !IsInputReceived)));
        // Each attack trigger is armed by HookStateValue. The attack clips return to IDLE on their
        // own.
        customTransition.Add(new FSMTransitionMetadata("IDLE", "BASICATTACK", new(() => basicAttackTrigger.IsTriggered())));
        customTransition.Add(new FSMTransitionMetadata("BASICATTACK", "IDLE", new(() => true), true));

        customTransition.Add(new FSMTransitionMetadata("IDLE", "STOMP", new(() => stompTrigger.IsTriggered())));
        customTransition.Add(new FSMTransitionMetadata("STOMP", "IDLE", new(() => true), true));

        customTransition.Add(new FSMTransitionMetadata("IDLE", "ROTATELASER", new(() => rotateLaserTrigger.IsTriggered())));
        customTransition.Add(new FSMTransitionMetadata("ROTATELASER", "ROTATELASER_LOOP", new(() => true), true));
        // The loop clip plays until the synced state goes back to Idle, which happens on laser
        // timeout or cancel.
        customTransition.Add(new FSMTransitionMetadata("ROTATELASER_LOOP", "ROTATELASER_END", new(() => state == EState.Idle)));
        customTransition.Add(new FSMTransitionMetadata("ROTATELASER_END", "IDLE", new(() => true), true));
        
        return customTransition;
    }

    public override void CancelCurrentAction()
    {
        base.CancelCurrentAction();

        // Resets the laser timer and angle, so a cancelled laser starts again from angle 0 with
        // its timer cleared.
        state = EState.Idle;
        rotateLaserTimer.SetTimer(0);
        laserAngle = 0;
        NetworklaserPhase = 0;
    }

    protected override void OnRpcCancelCurrentAction()
    {
        base.OnRpcCancelCurrentAction();

        // Clears everything the state hook and the laser hook set up on this machine: pending
        // triggers, disabled steering, the weapon light, the beam objects, the laser point and the
        // looping sound.
        stompTrigger.SetValue(false);
        rotateLaserTrigger.SetValue(false);
        basicAttackTrigger.SetValue(false);
        steeringSpeed = 1;
        weaponLightOn = false;
        foreach(var laser in lasers)
        {
            if(laser != null)
                Destroy(laser);
        }
        lasers.Clear();
        laserPoint.gameObject.SetActive(false);
        rotateLaserSoundEvent.Stop();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The beams are standalone scene objects, so they must be destroyed with the boss.
        foreach (var laser in lasers)
        {
            if (laser != null)
                Destroy(laser);
        }
        lasers.Clear();
        laserPoint.gameObject.SetActive(false);
        rotateLaserSoundEvent.Stop();
    }

    /// <summary>
    /// Runs when the synced state changes. Idle arms nothing, and the return to idle comes from the
    /// animation transitions.
    /// </summary>
    void HookStateValue(EState oldValue, EState newValue)
    {
        if (newValue == EState.BasicAttack)
        {
            basicAttackTrigger.SetValue(true);
        }
        else if (newValue == EState.Stomp)
        {
            stompTrigger.SetValue(true);
        }
        else if (newValue == EState.RotateLaser)
        {
            rotateLaserTrigger.SetValue(true);
            // Steering stays off for the whole laser, until RpcEndRotateLaser or a cancel sets it
            // back to 1.
            steeringSpeed = 0;
        }
    }

    #region Functions Fired by AnimationCurve
    public void CreateItemFxAnimation()
    {
        SpriteFx.Pool.Spawn(itemFxPrefab, itemFxPoint.position, null);
    }
    #endregion

    #region BasicAttack
    [Server]
    public void BasicAttack()
    {
        // Attacks can only start from Idle. A request during another attack is dropped.
        if (state != EState.Idle)
            return;

        Networkstate = EState.BasicAttack;
    }

    /// <summary>
    /// Animation event. It runs on every machine, but only the server spawns the swing effect and
    /// the hit. The swing is aimed from the boss toward CurrentLookingPosition, with its angle used
    /// as the effect's Z rotation.
    /// </summary>
    public void FireBasicAttackAnimation()
    {
        if (isServer)
        {
            Vector2 dirVector = CurrentLookingPosition - (Vector2)transform.position;
            Vector2 position = transform.position;
            var angle = BratavexUtility.GetAngleFromVector(dirVector);
            basicAttackFireData.CreateSwingFx(false, transform, position, new Vector3(0,0,angle), 1);
            basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack
                , RequestStandardDamage(), "BasicAttack", false, this, position, position + dirVector);
        }
    }

    public void EndBasicAttackAnimation()
    {
        if (isServer)
        {
            state = EState.Idle;
        }
    }

    /// <summary>
    /// Animation events that drive weaponLightOn, which controls the weapon animator's BASICATTACK
    /// state.
    /// </summary>
    public void BasicAttackWeaponOn()
    {
        weaponLightOn = true;
    }

    public void BasicAttackWeaponOff()
    {
        weaponLightOn = false;
    }
    #endregion

    #region Stomp
    [Server]
    public void Stomp()
    {
        if (state != EState.Idle)
            return;

        Networkstate = EState.Stomp;
    }

    /// <summary>
    /// Animation event with no server check. It draws a 3-unit warning line toward the look target
    /// wherever the clip plays, when warnings are visible for this unit or no CombatManager exists.
    /// </summary>
    public void BeginStompAnimation()
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            var toPlayer = (CurrentLookingPosition - (Vector2)transform.position);
            AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position,
                (Vector2)transform.position + toPlayer.normalized * 3, AOEWarningFactory.HostileWarningColor, 0.5f);
        }
    }

    /// <summary>
    /// The server spawns the stomp effect and hit the same way as the basic attack. Clients add a
    /// camera shake and the stomp sound, if one is assigned.
    /// </summary>
    public void FireStompAnimation()
    {
        if (isServer)
        {
            Vector2 dirVector = CurrentLookingPosition - (Vector2)transform.position;
            Vector2 position = transform.position;
            var angle = BratavexUtility.GetAngleFromVector(dirVector);
            stompFireData.CreateSwingFx(false, transform, position, new Vector3(0, 0, angle), 1);
            stompFireData.CreateAttack(EDamageFromType.DirectAttack
                , RequestStandardDamage(), "BasicAttack", false, this, position, position + dirVector);
        }

        if(isClient)
        {
            GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact, new Vector2(0, 0.4f), 0.2f);

            if (!stompSoundEvent.IsNull)
            {
                RuntimeManager.PlayOneShot(stompSoundEvent, transform.position);
            }
        }
    }

    public void EndStompAnimation()
    {
        if (isServer)
        {
            state = EState.Idle;
        }
    }
    #endregion

    #region RotateLaser
    [Server]
    public void RotateLaser()
    {
        if (state != EState.Idle)
            return;

        Networkstate = EState.RotateLaser;
        // Restarts the speed ramp, so each laser begins from a standstill at the current
        // laserAngle.
        currentLaserSpeed = 0;

        RpcRotateLaser();
    }

    [ClientRpc]
    void RpcRotateLaser()
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // Warning lines mark only the beams' starting directions, from 1.4 to 10 units out.
            // The beams then rotate away from them.
            float angleInterval = 360 / 5;
            for(int i = 0; i < 5; ++i)
            {
                Vector2 dir = BratavexUtility.GetVector3FromAngle(laserAngle + angleInterval * i);
                AOEWarningFactory.CreateAoe_RangeAttackLine(laserPoint.position + (Vector3)dir * 1.4f,
                laserPoint.position + (Vector3)dir * 10, AOEWarningFactory.HostileWarningColor, 0.6f);
            }
        }
    }

    /// <summary>
    /// Animation event. It switches the beams on and starts the damage loop in Update.
    /// </summary>
    public void FireRotateLaserAnimation()
    {
        if (isServer)
        {
            NetworklaserPhase = 1;
        }
    }

    [ClientRpc]
    void RpcEndRotateLaser()
    {
        steeringSpeed = 1;
    }

    void HookLaserPhase(int oldValue, int newValue)
    {
        // Old beams are always cleared first, so repeated phase changes never leave duplicate beam
        // objects.
        foreach (var laser in lasers)
        {
            if (laser != null)
                Destroy(laser);
        }
        lasers.Clear();
        if (newValue == 1)
        {
            rotateLaserSoundEvent.Play();
            for (int i = 0; i < 5; ++i)
            {
                GameObject go = Instantiate(laserPrefab, laserPoint.transform.position, Quaternion.identity);
                lasers.Add(go);
            }
        }
        else
        {
            rotateLaserSoundEvent.Stop();
        }
        laserPoint.gameObject.SetActive(newValue == 1);
    }
    #endregion

    #region Spear
    [Server]
    public void FireSpear(Vector3 target)
    {
        // Randomly picks +1 or -1 to choose the side the spear comes from. A roll of exactly 0
        // gives +1.
        float spearDirection = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));

        // The warning RPC and the delayed spawn use the same target and side, so the line shown
        // matches the spear's path.
        RpcFireSpear(target, spearDirection);
        StartCoroutine(FireSpearCoroutine(target, spearDirection));
    }

    [ClientRpc]
    void RpcFireSpear(Vector3 spearTarget, float direction)
    {
        if (!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            // The line starts 15 units to the chosen side of the target and runs 30 units back
            // across it. For example, target x = 10 with direction -1 gives a line from x = -5 to
            // x = 25, passing through the target at its middle.
            float x = spearTarget.x + direction * 15;
            Vector2 target = new Vector2(x, spearTarget.y);
            AOEWarningFactory.CreateAoe_RangeAttackLine(target, target + new Vector2(-direction * 30, 0),
                AOEWarningFactory.HostileWarningColor, 0.6f);
        }
    }

    IEnumerator FireSpearCoroutine(Vector3 spearTarget, float direction)
    {
        // This 0.6 s wait matches the warning line's 0.6, so the spear appears as the warning
        // ends.
        yield return new WaitForSeconds(0.6f);

        float x = spearTarget.x + direction * 15;
        Vector2 target = new Vector2(x, spearTarget.y);

        // Spawned on the server along the same path as the warning, as an Ice projectile at two
        // thirds of standard damage.
        var bullet = Bullet.Pool.Spawn(spearBulletPrefab, target,
            false, EDamageFromType.None, "Spear",
            RequestStandardDamage() * 0.666f, 25, 2, this, GetHostileFactionLayers(EDamageFromType.None), 0.5f,
            target, target + new Vector2(-direction * 30, 0), elementalType : EDamageElementalType.Ice);
    }
    #endregion
}
