/*
 * Keeps a ring of chakram objects orbiting the avatar and damages hostile targets they touch.
 * OnUpdate advances a synced angle and orbit radius, circle-casts at each chakram, applies
 * lightning-element damage and a chance-based debuff, and records each target per chakram so that
 * chakram cannot hit it again until the record expires. Setting the synced chakram count on
 * enable, disable or level change rebuilds the chakram objects in its hook, and Update_Client
 * places them each frame from the angle and radius. RpcHit plays hit effects and sound on clients,
 * and BuildKeywords formats the per-level values for description text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;

public class Charm_FireChakram : Charm_Basic
{
    [Header("Angle")]
    [SyncVar]
    public float angle = 0.0f;
    public float Networkangle { get => angle; set => angle = value; }
    /// <summary>
    /// Degrees per second added to the angle; at 300 and 60 frames per second that is 5 degrees per
    /// frame.
    /// </summary>
    public float angleSpeed = 300.0f;

    [Header("Attack")]
    public int[] bulletCountByLevel = new int[0];

    /// <summary>
    /// Percent of the avatar's LightningDamage stat dealt per hit, by level index; index 2 gives
    /// 80, so a stat of 25 deals 20.
    /// </summary>
    public int[] damagePercentByLevel = new int[] { 50, 50, 80, 80, 110 };
    public string damageId = "Charm_Chakram";
    public float charkramAttackRadius = 0.25f;
    /// <summary>
    /// Static buffer shared by every instance; a cast keeps at most 10 hits, so further overlaps on
    /// that frame are ignored.
    /// </summary>
    static RaycastHit2D[] hits = new RaycastHit2D[10];
    [SyncVar]
    public float orbitRadius = 2.0f;
    public float NetworkorbitRadius { get => orbitRadius; set => orbitRadius = value; }
    [SyncVar(hook = nameof(OnCurrentChakramCountChanged))]
    public int currentChakramCount = 0;
    public int NetworkcurrentChakramCount
    {
        get => currentChakramCount;
        // The setter runs the hook itself when the value changes, so the chakrams are rebuilt
        // where the value is set as well as through the SyncVar hook.
        set
        {
            int old = currentChakramCount;
            currentChakramCount = value;
            if (old != value) OnCurrentChakramCountChanged(old, value);
        }
    }
    public GameObject slashFxPrefab;
    public EventReference slashSoundEvent;
    /// <summary>
    /// Position i in this list is the chakramIndex stored in attackedList records.
    /// </summary>
    List<GameObject> chakrams = new ();
    public int staggeringLevel = 1;
    public float externalForcePower = 1;

    [Header("Debuff")]
    public int[] debuffPercentByLevel = new int[] { 0, 5, 10, 15, 25 };
    public CharacterDebuff debuffPrefab;

    [Header("Visual")]
    public GameObject chakramPrefab;

    /// <summary>
    /// Record of one target hit by one chakram; timer counts seconds since the hit.
    /// </summary>
    class Attacked
    {
        public float timer;
        public CombatBehaviour combatBehaviour;
        public int chakramIndex;
    }
    List<Attacked> attackedList = new ();

    private void Awake()
    {
        // Paired with the unsubscribe in OnDestroy.
        OptionsBinding.Instance.OnOptionsChanged += OnOptionsChanged;   
    }

    private void OnDestroy()
    {
        // Skips the unsubscribe when the options singleton no longer exists at destruction.
        if (OptionsBinding.Instance)
        {
            OptionsBinding.Instance.OnOptionsChanged -= OnOptionsChanged;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        Networkangle = angle + Time.deltaTime * angleSpeed;
        // Wraps after four turns (1440 degrees) rather than one: the radius uses sin(angle/2),
        // whose period is 720 degrees, so a wrap at 360 would make the radius jump.
        if (angle > 360f * 4f)
        {
            Networkangle = angle - 360f * 4f;
        }
        // Sine gives -1..1, so the radius spans 0.5..2.0; angle 180 gives sin(90°)=1 and radius
        // 2.0, angle 540 gives sin(270°)=-1 and radius 0.5.
        NetworkorbitRadius = (Mathf.Sin(angle * Mathf.Deg2Rad / 2f) + 1f) * 0.75f + 0.5f;

        // Bitmask of the avatar's own faction, tested against each target's hostile layers below.
        long layer = RuntimeFactionManager.Instance.FindFactionLayer(NetworkAvatar.faction);
        
        if (NetworkAvatar && !NetworkAvatar.IsDead && IsEffectEnabled)
        {
            for (int i = 0; i < chakrams.Count; i++)
            {
                Vector2 point = chakrams[i].transform.position;
                // Zero direction and distance turn the cast into an overlap test at the chakram's
                // position.
                int hitCount = Physics2D.CircleCastNonAlloc(point, charkramAttackRadius, Vector2.zero,
                    hits, 0.0f, CombatManager.Topdown1FLayerMask);

                for (int j = 0; j < hitCount; j++)
                {
                    if (hits[j] && hits[j].collider.TryGetComponent(out Hitbox hitbox))
                    {
                        var combat = hitbox.GetCombatBehaviour();
                        if (combat)
                        {
                            // Check Attacked List
                            bool hasAttacked = false;
                            // Matches target and chakram index together, so different chakrams can
                            // each hit the same target within the same half second.
                            foreach (var attack in attackedList)
                            {
                                if (attack.combatBehaviour == combat && attack.chakramIndex == i)
                                {
                                    hasAttacked = true;
                                    break;
                                }
                            }
                            if (hasAttacked)
                            {
                                continue;
                            }
                            // Skips units that are not hostile to this avatar's faction; combat
                            // behaviours that are not UnitAvatar are not filtered here.
                            if (combat is UnitAvatar unitTarget && (unitTarget.GetHostileFactionLayers() & layer) == 0)
                            {
                                continue;
                            }


                            // Vector from the hit point to the chakram's center, passed as the
                            // damage's external force.
                            Vector2 externalForce = point - hits[j].point;
                            // With a stat of 40 at level index 2: 40 * 80 / 100 = 32 damage.
                            float damage = NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage) * 
                                damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;
                            var damageInstance = DamageInstance.GetDamage(NetworkAvatar, damageId, hits[j].point, NetworkAvatar.GetHostileFactionLayers(),
                                    damage, EDamageType.Projectile, EDamageFromType.None, externalForce, 0, 0f);
                            damageInstance.elementalType = EDamageElementalType.Lightning;
                            // Only a successful hit is reported to clients; the debuff roll and
                            // the record below happen whatever the result.
                            if (combat.ApplyDamage(damageInstance) == EApplyDamageResult.Success)
                            {
                                RpcHit(hits[j].point, (int)combat.BodyMaterial);
                            }
                            if (combat is UnitAvatar unit)
                            {
                                int percent = debuffPercentByLevel.SafeRandomAccess(CurrentLevelToIdx());
                                // Range(0, 100) on ints yields 0..99, so a percent of 25 hits 25
                                // times in 100 and 0 never does.
                                if (UnityEngine.Random.Range(0, 100) < percent)
                                {
                                    unit.ApplyDebuff(debuffPrefab, NetworkAvatar);
                                }
                            }
                            // Recorded even when the damage did not succeed, so this chakram
                            // ignores the target for the next half second either way.
                            attackedList.Add(new Attacked()
                            {
                                timer = 0.0f,
                                combatBehaviour = combat,
                                chakramIndex = i
                            });
                        }
                    }
                }
            }
        }

        // Ages records even while the effect is off; a record is dropped once its target is
        // destroyed or after 0.5 seconds, and RemoveAt(i--) keeps the index on the next entry.
        for (int i = 0; i < attackedList.Count; i++)
        {
            attackedList[i].timer += Time.deltaTime;
            if (attackedList[i].combatBehaviour == null || attackedList[i].timer > 0.5f)
            {
                attackedList.RemoveAt(i--);
            }
        }
    }

    protected override void Update_Client()
    {
        base.Update_Client();

        if (NetworkAvatar)
        {
            // With no chakrams the division gives infinity, but the loop below then does not run.
            float sliceAngle = 360f / chakrams.Count;
            for (int i = 0; i < chakrams.Count; i++)
            {
                float stepAngle = sliceAngle * i;
                var c = chakrams[i];
                if (c == false)
                    continue;
                // Spaces chakrams evenly and rotates them by the synced angle; with 3 chakrams
                // they sit at angle, angle+120 and angle+240 degrees.
                c.transform.position = NetworkAvatar.transform.position + 
                    new Vector3(Mathf.Cos((angle + stepAngle) * Mathf.Deg2Rad), Mathf.Sin((angle + stepAngle) * Mathf.Deg2Rad), 0) * orbitRadius;
            }    
        }
    }

    /// <summary>
    /// Builds description keywords for one level or, with showAllLevel, a range from index 0 to
    /// maxLevel; PERCENT carries the damage percent and DEBUFF the debuff chance.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string count;
        if (showAllLevel == false)
        {
            count = $"{bulletCountByLevel.SafeRandomAccess(LevelToIdx(level))}";
        }
        else
        {
            count = $"{bulletCountByLevel.SafeRandomAccess(0)}→{bulletCountByLevel.SafeRandomAccess(maxLevel)}";
        }

        string damage, damageStep, percent;
        if (showAllLevel == false)
            damage = $"{damagePercentByLevel.SafeRandomAccess(LevelToIdx(level))}";
        else
        {
            string start = $"{damagePercentByLevel.SafeRandomAccess(0)}";
            string end = $"{damagePercentByLevel.SafeRandomAccess(maxLevel)}";
            damage = $"{start}→{end}";
        }

        // Uses the avatar's real stat when one is given; otherwise a base value of 20 stands in.
        if (avatar && !ignoreAvatarStatus)
        {
            if (showAllLevel == false)
            {
                // Formatted with no decimals; the bullet count is appended as "x3" only when above
                // one.
                float v = avatar.GetCustomStat(ECustomStat.LightningDamage) * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
                damageStep = $"{v:#}";
                int bulletCount = bulletCountByLevel.SafeRandomAccess(LevelToIdx(level));
                if (bulletCount > 1)
                {
                    damageStep += "x" + bulletCount.ToString();
                }
            }
            else
            {
                // Integer arithmetic truncates: a stat of 25 at 50 percent gives 25 * 50 / 100 =
                // 12.
                int start = avatar.GetCustomStat(ECustomStat.LightningDamage) * damagePercentByLevel.SafeRandomAccess(0) / 100;
                int end = avatar.GetCustomStat(ECustomStat.LightningDamage) * damagePercentByLevel.SafeRandomAccess(maxLevel) / 100;
                int bulletCount = bulletCountByLevel.SafeRandomAccess(maxLevel);

                damageStep = $"{start}→{end}";
                if (bulletCount > 1)
                {
                    damageStep += "x" + bulletCount.ToString();
                }
            }
        }
        else
        {
            if (showAllLevel == false)
            {
                // Level index 2 gives 20 * 0.8 = 16.
                float v = 20.0f * (damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)) / 100f);
                damageStep = $"{v:#}";
                int bulletCount = bulletCountByLevel.SafeRandomAccess(LevelToIdx(level));
                if (bulletCount > 1)
                {
                    damageStep += "x" + bulletCount.ToString();
                }
            }
            else
            {
                // With the default table this gives 20 * 50 / 100 = 10 and 20 * 110 / 100 = 22.
                int start = 20 * damagePercentByLevel.SafeRandomAccess(0) / 100;
                int end = 20 * damagePercentByLevel.SafeRandomAccess(maxLevel) / 100;
                int bulletCount = bulletCountByLevel.SafeRandomAccess(maxLevel);

                damageStep = $"{start}→{end}";
                if (bulletCount > 1)
                {
                    damageStep += "x" + bulletCount.ToString();
                }
            }
        }

        if (showAllLevel == false)
        {
            percent = $"{debuffPercentByLevel.SafeRandomAccess(LevelToIdx(level))}";
        }
        else
        {
            string start = $"{debuffPercentByLevel.SafeRandomAccess(0)}";
            string end = $"{debuffPercentByLevel.SafeRandomAccess(maxLevel)}";
            percent = $"{start}→{end}";
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("COUNT", count, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("DAMAGE", damageStep, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("PERCENT", damage, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("DEBUFF", percent, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // Goes through the property so the hook rebuilds the chakrams.
        NetworkcurrentChakramCount = bulletCountByLevel.SafeRandomAccess(CurrentLevelToIdx());
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // A count of zero makes the hook destroy every chakram and create none.
        NetworkcurrentChakramCount = 0;
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        NetworkcurrentChakramCount = bulletCountByLevel.SafeRandomAccess(LevelToIdx(newLevel));
    }

    /// <summary>
    /// Destroys all current chakrams and spawns newCount new ones evenly spaced from angle 0;
    /// Update_Client then applies the synced angle. Without an avatar the list stays empty.
    /// </summary>
    private void OnCurrentChakramCountChanged(int oldCount, int newCount)
    {
        bool isPlayer = NetworkAvatar is PlayerAvatar;
        foreach (var chakram in chakrams)
        {
            if (chakram)
                Destroy(chakram);
        }
        chakrams.Clear();
        if (NetworkAvatar)
        {
            float sliceAngle = 360f / newCount;
            for (int i = 0; i < newCount; i++)
            {
                float stepAngle = sliceAngle * i;
                var chakramInstance = Instantiate(chakramPrefab);
                chakramInstance.transform.position = NetworkAvatar.transform.position +
                    new Vector3(Mathf.Cos(stepAngle * Mathf.Deg2Rad), Mathf.Sin(stepAngle * Mathf.Deg2Rad), 0) * orbitRadius;

                chakrams.Add(chakramInstance);
                var spriteRenderer = chakramInstance.GetComponentInChildren<Animator2D_SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    // Transparency depends on whether the avatar is a player and whether this
                    // object is owned locally.
                    spriteRenderer.SetTransparentOnMultiplayer(isPlayer, isOwned ? 1 : 0);
                }
            }
        }
    }

    [ClientRpc]
    void RpcHit(Vector3 point, int material)
    {
        // Each hit effect gets a random rotation.
        SpriteFx.Pool.Spawn(slashFxPrefab, point).
            SetRotation(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)));

        if (slashSoundEvent.IsNull == false)
        {
            var instance = RuntimeManager.CreateInstance(slashSoundEvent);
            // Passes the target's body material enum value to the sound's Material parameter.
            instance.setParameterByName("Material", (float)material);
            instance.set3DAttributes(point.To3DAttributes());
            instance.start();
            // Releasing after start lets FMOD free the instance once the sound finishes.
            instance.release();
        }
    }

    /// <summary>
    /// Reapplies the multiplayer transparency to every chakram when game options change.
    /// </summary>
    void OnOptionsChanged()
    {
        bool isPlayer = NetworkAvatar is PlayerAvatar;
        foreach (var chakram in chakrams)
        {
            var spriteRenderer = chakram.GetComponentInChildren<Animator2D_SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.SetTransparentOnMultiplayer(isPlayer, isOwned ? 1 : 0);
            }
        }
    }
}
