/*
 * Runs a server-driven orbiting summon that circles its charm's avatar and fires bullets at the
 * nearest hostile creature. Update advances a rotation angle shared by all bats once per frame,
 * and LateUpdate clears the flag that allows this. It then steers toward an orbit point clipped
 * against tile walls and ticks the attack timer, which is sped up by the avatar's attack-speed
 * stat. Fire captures a target and starts a burst, which Update drains one bullet per
 * sequenceFiringTimer tick through CreateBullet. HandleAttack rolls debuffs on each hit, and
 * nothing moves or fires until SetCharm supplies the owner.
 */
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class GreenBat : NetworkBehaviour
{
    /// <summary>
    /// Shared by every bat so all orbits rotate together; advanced at most once per frame by
    /// whichever bat updates first.
    /// </summary>
    public static float globalRotateAngle;
    /// <summary>
    /// Set by the first bat to advance globalRotateAngle in a frame, and cleared in LateUpdate.
    /// </summary>
    protected static bool globalRotateUpdated;

    public StudioEventEmitter fireSoundEvent;
    public EDamageElementalType elementalType;

    [Header("총알")]
    public string damageId = "Charm_Planet_Blue";
    public GameObject bulletPrafab;
    public GameObject enhancedBulletPrafab;
    /// <summary>
    /// Delay between attacks, ticked with a delta scaled by the PLANETATTACKSPEED stat.
    /// </summary>
    public Timer fireIntervalTimer = new Timer(0.5f);

    [HideInInspector] public bool automaticFiring = true;

    /// <summary>
    /// Owner assigned through SetCharm; while it is null, Update neither moves nor fires.
    /// </summary>
    Charm_SummonGreenBat charm;
    /// <summary>
    /// Bullets per attack before amplification; Fire multiplies it by its amplify argument to get
    /// fireCountInThisTime.
    /// </summary>
    public int fireCount = 1;
    public int fireCountInThisTime;
    [Header("한번 공격에 발사하는 총알 갯수")]
    public Timer sequenceFiringTimer = new Timer(0.2f);
    /// <summary>
    /// Bullets already spawned in the current burst, reset to zero by Fire.
    /// </summary>
    int fireCounter;
    bool isFiring;
    /// <summary>
    /// Aim point captured when a burst starts, so every bullet in the burst flies there even if the
    /// target moves.
    /// </summary>
    Vector3 firingPosition;

    [Header("Movement")]
    public float orbitRadius = 1f;
    public float orbitSpeed = 1f;
    [Header("Random Options")]
    public bool enableRandomDir = false;
    public bool enableRandomSequenceFiringTimer = false;

    float speed = 3f;
    [Header("Enhanced")]
    [SyncVar]
    public bool isEnhanced = false;

    /// <summary>
    /// Added to the orbit angle so several bats can sit at different points on the same circle.
    /// </summary>
    public float orbitGlobalOffset;
    float currentOrbitAngle;

    [Header("Animation")]
    public Animator2D_Basic animator;
    public Animator2D_Basic subAnimator;

    [Header("Debuff")]
    public CharacterDebuff fireDebuff;
    public CharacterDebuff iceDebuff;
    public CharacterDebuff lightningDebuff;

    private void Awake()
    {
        // Each bat gets its own follow speed, so bats trail behind the orbit point by different
        // amounts.
        speed = Random.Range(4f, 6f);
    }

    // Start is called before the first frame update
    void Start()
    {
        List<FSMTransitionMetadata> meta = new List<FSMTransitionMetadata>();
        // Ties the IDLE and ENHANCED animation states to the synced isEnhanced, so clients switch
        // visuals when the SyncVar arrives.
        meta.Add(new FSMTransitionMetadata("IDLE", "ENHANCED", new FSMTransitionCriteria(() => { return isEnhanced; }), false));
        meta.Add(new FSMTransitionMetadata("ENHANCED", "IDLE", new FSMTransitionCriteria(() => { return !isEnhanced; }), false));

        animator.SetTransition(meta);
        if(subAnimator)
        {
            subAnimator.SetTransition(meta);
        }
    }

    // Update is called once per frame
    [ServerCallback]
    void Update()
    {
        if(!NetworkServer.active) 
        {
            return;
        }

        // Only the first bat in a frame advances the shared angle, so with any number of bats it
        // turns 10 degrees per second rather than 10 per bat.
        if(!globalRotateUpdated)
        {
            globalRotateAngle += Time.deltaTime * 10f;
            if(globalRotateAngle > 360f)
            {
                globalRotateAngle -= 360f;
            }
            else if(globalRotateAngle < -360f)
            {
                globalRotateAngle += 360f;
            }

            globalRotateUpdated = true;
        }

        if (charm)
        {
            // Movement Section
            // 1. Calculate desired position based on the avatar's position.
            currentOrbitAngle += Time.deltaTime * orbitSpeed;
            if(currentOrbitAngle > 360f)
            {
                currentOrbitAngle -= 360f;
            }
            else if(currentOrbitAngle < -360f)
            {
                currentOrbitAngle += 360f;
            }

            // The sum of the bat's own angle, its offset and the shared angle gives the direction
            // from the avatar to this bat's orbit slot.
            Vector3 circlePos = BratavexUtility.GetVector3FromAngle(currentOrbitAngle + orbitGlobalOffset + globalRotateAngle);

            Vector3 maxPosCheck;

            // If a tile wall lies within orbitRadius in that direction, the goal is pulled back a
            // quarter of circlePos from the hit point, which keeps the bat out of the wall.
            var result = Physics2D.Raycast(charm.NetworkAvatar.transform.position, circlePos, orbitRadius, CombatManager.TileLayerMask);
            if(!result)
            {
                maxPosCheck = charm.NetworkAvatar.transform.position + circlePos * orbitRadius;
            }
            else
            {
                maxPosCheck = result.point - (Vector2)(circlePos * 0.25f);
            }

            // The direction is not normalized, so each step is proportional to the remaining
            // distance and the bat eases in. For example, speed 5, distance 2 and dt 0.02 give a
            // step of 0.2.
            Vector3 dir = maxPosCheck - transform.position;

            // Movement
            transform.position += speed * Time.deltaTime * dir;

            // Attacks only start outside peace mode, while the owner is alive and in battle, and
            // when no burst is running.
            if (!CombatManager.Instance.PeaceMode && charm.NetworkAvatar && !charm.NetworkAvatar.IsDead && charm.NetworkAvatar.IsInBattle && !isFiring && automaticFiring)
            {
                // The stat is read as a percentage. PLANETATTACKSPEED 50 scales dt by 1.5, so the
                // 0.5 s interval passes in about 0.33 s.
                var dt = Time.deltaTime * (1f + charm.NetworkAvatar.GetCustomStatUnsafe("PLANETATTACKSPEED") / 100f);
                if (fireIntervalTimer.Update(dt))
                {
                    Fire(1);
                }
            }

            // Drains the burst: each tick spawns one bullet toward firingPosition until
            // fireCounter reaches fireCountInThisTime. For example, fireCount 3 with amplify 1
            // gives three bullets 0.2 s apart.
            if (isFiring && sequenceFiringTimer.Update(Time.deltaTime))
            {
                if (enableRandomSequenceFiringTimer)
                {
                    sequenceFiringTimer.Ratio = Random.Range(0f, 0.8f);
                }

                // Create Bullet
                CreateBullet(transform.position, firingPosition);
                fireCounter++;
                if (fireCounter >= fireCountInThisTime)
                {
                    isFiring = false;
                }
            }
        }
    }

    [ServerCallback]
    private void LateUpdate()
    {
        if(!NetworkServer.active)
        {
            return;
        }

        // LateUpdate runs after every Update, so clearing the flag here lets the first bat in the
        // next frame advance the angle again.
        globalRotateUpdated = false;
    }

    /// <summary>
    /// When a target is found, Fire starts a burst of fireCount × amplify bullets. Otherwise it
    /// only sets firingPosition to the avatar's aim point and leaves isFiring false, so no bullets
    /// spawn from this call.
    /// </summary>
    public void Fire(int amplify)
    {
        if(charm.NetworkAvatar.IsDead)
        {
            return;
        }

        UnitAvatar target = SearchTarget();
        if (target != null)
        {
            isFiring = true;
            fireCountInThisTime = fireCount * amplify;
            fireCounter = 0;

            firingPosition = target.transform.position;

            return;
        }

        firingPosition = charm.NetworkAvatar.AimedPosition;
    }

    public void SetCharm(Charm_SummonGreenBat charm)
    {
        this.charm = charm;
    }

    void CreateBullet(Vector3 position, Vector3 targetPosition)
    {
        if (fireSoundEvent)
        {
            fireSoundEvent.Play();
        }
       
        // Damage is the charm's base plus PLANETDAMAGE percent, and enhancement adds another 50%.
        // For example, base 10 with PLANETDAMAGE 20 gives 12, and 18 when enhanced.
        float damage;
        if(charm)
        {
            damage = charm.GetDamage();
            if(charm.NetworkAvatar)
            {
                damage += damage * charm.NetworkAvatar.GetCustomStatUnsafe("PLANETDAMAGE") / 100f;
            }
        }
        else
        {
            damage = 0f;
        }

        if(enableRandomDir)
        {
            // Replaces the aim with a point one unit from the spawn position in a random
            // direction.
            targetPosition = position + (Vector3)Random.insideUnitCircle.normalized;
        }


        if (isEnhanced)
        {
            damage += damage * 0.5f;
            Bullet.Pool.Spawn(enhancedBulletPrafab,
                                transform.position,
                                true,
                                EDamageFromType.None,
                                damageId,
                                damage,
                                0,
                                0f,
                                charm.NetworkAvatar,
                                charm.NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                                0.3f,
                                position,
                                targetPosition,
                                onTriggerEnter2D: HandleAttack, 
                                elementalType: elementalType);
        }
        else
        {
            Bullet.Pool.Spawn(bulletPrafab,
                                transform.position,
                                true,
                                EDamageFromType.None,
                                damageId,
                                damage,
                                0,
                                0f,
                                charm.NetworkAvatar,
                                charm.NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                                0.3f,
                                position,
                                targetPosition,
                                onTriggerEnter2D: HandleAttack,
                                elementalType: elementalType);
        }

    }

    /// <summary>
    /// Hit callback for every bullet. Against a UnitAvatar, and only while the owner has a positive
    /// PLANETDEBUFF stat, each of the three debuffs is rolled on its own. With planetDebuffPercent
    /// at 10, each debuff has a 10% chance.
    /// </summary>
    void HandleAttack(CombatBehaviour behaviour, DamageInstance instance, ProjectileBase @base)
    {
        if(charm && charm.NetworkAvatar && behaviour != null)
        {
            UnitAvatar unit = behaviour as UnitAvatar;
            if(unit != null && charm.NetworkAvatar.GetCustomStatUnsafe("PLANETDEBUFF") > 0)
            {
                var chance = KeywordDatabase.GetConstValue("planetDebuffPercent", true);

                if (Random.Range(0f, 100f) <= chance)
                {
                    unit.ApplyDebuff(fireDebuff, charm.NetworkAvatar);
                }
                if (Random.Range(0f, 100f) <= chance)
                {
                    unit.ApplyDebuff(iceDebuff, charm.NetworkAvatar);
                }
                if (Random.Range(0f, 100f) <= chance)
                {
                    unit.ApplyDebuff(lightningDebuff, charm.NetworkAvatar);
                }
            }
        }
    }

    /// <summary>
    /// Scans all creatures and skips any that are destroyed, dead, the owner itself, untargetable,
    /// invulnerable, raised above YPos 5 or inactive. It also skips any whose hostile factions do
    /// not include the owner's faction. It returns the one nearest to the bat, not to the avatar,
    /// or null if none qualify.
    /// </summary>
    UnitAvatar SearchTarget()
    {
        UnitAvatar target = null;
        foreach (var c in CombatManager.Instance.AllCreatures)
        {
            if (!c)
            {
                continue;
            }
            if (c.IsDead)
            {
                continue;
            }

            if (c == charm.NetworkAvatar)
            {
                continue;
            }

            if (c.canBeTarget.IsFalse())
            {
                continue;
            }

            if (c.IsInvulnerable)
            {
                continue;
            }

            if(c.TopdownActor.YPos > 5f)
            {
                continue;
            }

            if (!c.gameObject.activeSelf)
            {
                continue;
            }

            if (!CombatManager.ContainsAttackableFaction(c.GetHostileFactionLayers(EDamageFromType.None), charm.NetworkAvatar.faction))
            {
                continue;
            }

            if(!target)
            {
                target = c;
            }
            else
            {
                var currentDistance = Vector3.Distance(target.transform.position, transform.position);
                if (Vector3.Distance(c.transform.position, transform.position) < currentDistance)
                {
                    target = c;
                }
            }
        }

        return target;
    }
}
