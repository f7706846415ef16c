/*
 * Keeps one server-spawned companion unit beside the player while the charm is enabled, and scales
 * its HP and attack by charm level. Each frame OnUpdate removes the unit if the player is dead.
 * Otherwise, while no unit exists, it advances a revive timer that calls Summon when it fires.
 * Summon searches for a free spot near the player, spawns the unit over the network, ties it to
 * the player as leader and applies the level, jellyfish and chaos settings. The ICompanionCharm
 * methods build UI text from the prefab and the level tables without needing a live unit.
 */
using Mirror;
using UnityEngine;
using FMODUnity;
using NaughtyAttributes;
using TMPro;
public class Charm_SummonUnit : Charm_Basic, ICompanionCharm
{
    public string followerDamageId = "Charm_GoldenHandbell";

    public LocalizedString unitName = new LocalizedString("Companion_XXX");

    public LocalizedString HPHeader = new("UI_CompanionParam_HP");
    public LocalizedString DamageHeader = new("UI_CompanionParam_Damage");
    public LocalizedString ReviveTimeHeader = new("UI_CompanionParam_ReviveTime");
    public int[] damageByLevel = new int[] { 8, 15, 25, 34, 44 };
    public int[] hpByLevel = new int[] { 10, 20, 30, 40, 50 };

    public Timer defaultReviveTimer = new Timer(20);

    public StudioEventEmitter summonSound, desummonSound, reviveSound;

    public GameObject summonFxPrefab;
    public GameObject unitPrefab;

    /// <summary>
    /// The live companion, or none. The Unity null check makes a destroyed unit read as false, and
    /// that is what lets the revive timer start again after the unit is gone.
    /// </summary>
    UnitAI_NewBasic currentUnit;
    /// <summary>
    /// Reusable buffer for the non-allocating casts in Summon; only the hit count is read.
    /// </summary>
    private RaycastHit2D[] hits = new RaycastHit2D[10];

    [Header("Follower Jellyfish Bonus Flag")]
    public bool isJellyfish = false;
    /// <summary>
    /// Remembers the double-attack amount last added to the unit, so it can be subtracted before a
    /// new amount is added and the unit never carries two amounts at once.
    /// </summary>
    private int appliedJellyfishAttackSpeed = 0;

    /// <summary>
    /// Stored so that units summoned later also get forced chaos damage; SetChaoticMode changes it.
    /// </summary>
    bool chaoticMode = false;

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // If NetworkAvatar Is Dead
        if (NetworkAvatar.IsDead)
        {
            // If Unit Exists
            // Desummon
            if (currentUnit)
            {
                // Clears the leader link before destroying the unit. Unlike OnDisabledEffect, this
                // path plays no desummon sound or effect.
                currentUnit.Avatar.SetLeader(null, true);
                NetworkServer.Destroy(currentUnit.gameObject);
                currentUnit = null;
            }
        }
        // If not
        else
        {
            // If unit Doesn't Exist, Update revive Timer
            if (!currentUnit)
            {
                // Revive speed scales with the player's stat. With FOLLOWERREVIVE at 50 the
                // multiplier is 1.5, so each frame advances the timer by 1.5 times deltaTime; at 0
                // it runs at normal speed.
                var multiplier = 1f + NetworkAvatar.GetCustomStatUnsafe("FOLLOWERREVIVE") / 100f;

                if (defaultReviveTimer.Update(Time.deltaTime * multiplier))
                {
                    // Revive
                    // 만약 Revive 시도에 실패하면 잠시 후 다시 소환을 시도함.
                    if (!Summon())
                    {
                        // Moves the timer most of the way through its period, so a failed spot
                        // search is retried soon instead of after a full revive wait.
                        defaultReviveTimer.Ratio = 0.8f;
                    }
                }
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        // Set timer from zero
        defaultReviveTimer.SetTimer(0);
        // Tries to summon at once on enable. If that fails, the same shortened retry used in
        // OnUpdate applies.
        if (!Summon())
        {
            defaultReviveTimer.Ratio = 0.8f;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if(currentUnit)
        {
            // Plays the desummon effect at the unit's spot, before it is destroyed and cleared.
            RpcDesummon(currentUnit.transform.position);
            currentUnit.Avatar.SetLeader(null, true);
            NetworkServer.Destroy(currentUnit.gameObject);
            currentUnit = null;
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        if (currentUnit)
        {
            // Removes the old level's HP percent before adding the new one, so only one level's
            // bonus stays on the unit. For example, moving from index 1 to index 2 with the
            // default table gives -20 and then +30.
            currentUnit.Avatar.AddMaxHpPercent(-hpByLevel.SafeRandomAccess(LevelToIdx(oldLevel)), true);
            currentUnit.Avatar.AddMaxHpPercent(hpByLevel.SafeRandomAccess(LevelToIdx(newLevel)), true);
            currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(LevelToIdx(newLevel));

            if(isJellyfish)
            {
                if(NetworkAvatar)
                {
                    int jellyfishBonusAttack = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE");
                    // The bonus is a percent of the level attack, truncated. For example, attack
                    // 25 with JELLYFISHBASICDAMAGE 40 becomes 25 + 10 = 35.
                    currentUnit.Avatar.attack += (int)(currentUnit.Avatar.attack * jellyfishBonusAttack / 100.0f);

                    int jellyfishBonusAttackSpeed = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
                    // Subtracts the previously applied amount and then adds the current one, so
                    // repeated calls replace the value instead of stacking it.
                    currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", -appliedJellyfishAttackSpeed);
                    appliedJellyfishAttackSpeed = jellyfishBonusAttackSpeed;
                    currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK",  jellyfishBonusAttackSpeed);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the unit's attack from the current level and reapplies the jellyfish bonuses.
    /// Attack is reset first, so the bonus is never applied on top of an earlier bonus.
    /// </summary>
    public void UpdateUnitForJellyfish()
    {
        if (currentUnit)
        {
            currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(CurrentLevelToIdx());

            if (isJellyfish)
            {
                if (NetworkAvatar)
                {
                    int jellyfishBonusAttack = (int)(currentUnit.Avatar.attack * NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE") / 100.0f);
                    currentUnit.Avatar.attack += jellyfishBonusAttack;

                    int jellyfishBonusAttackSpeed = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
                    currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", -appliedJellyfishAttackSpeed);
                    appliedJellyfishAttackSpeed = jellyfishBonusAttackSpeed;
                    currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", jellyfishBonusAttackSpeed);
                }
            }
        }
    }

    bool Summon()
    {
        Vector3 spawnPos;
        int retryMax = 100;
        float size = 0;

        TopdownActorRenderingMetadata unitRenderBaseData;

        // If the prefab has no rendering metadata, size stays 0, so the ray covers only the offset
        // and the circle test has zero radius.
        if (unitPrefab.TryGetComponent<TopdownActorRenderingMetadata>(out unitRenderBaseData))
        {
            size = unitRenderBaseData.size.x;
        }

        do
        {
            // Get Random Position
            Vector3 insideUnitCircle = Random.insideUnitCircle;

            // 정규화된 객체로부터 거리를 0.5 ~ 2 사이로 떨어트림
            spawnPos = NetworkAvatar.transform.position +  insideUnitCircle.normalized * Random.Range(0.5f, 2);

            Vector2 posOffset = spawnPos - NetworkAvatar.transform.position;
            // Test Blockage ( Linecast + Physical Test )
            if(Physics2D.RaycastNonAlloc(NetworkAvatar.transform.position, posOffset.normalized, hits, posOffset.magnitude + size * 0.75f,CombatManager.BlockCharacterLayerMask) == 0)
            {
                // Second test: a circle cast with zero direction checks for overlap at the spot
                // itself. Only when both tests report no hits does the loop stop, before the
                // counter is decremented.
                if (Physics2D.CircleCastNonAlloc(spawnPos, size * 0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask) == 0)
                {
                    break;
                }
            }

            // A successful break leaves retryMax at 1 or more, so the check below fails only when
            // all 100 attempts were blocked.
            retryMax--;
        }
        while (retryMax > 0);

        // If retry over, failed to summon
        if (retryMax <= 0)
            return false;

        // If no problem, spawn Unit

        var spawnedUnit = Instantiate(unitPrefab,
            spawnPos,
            Quaternion.identity,
            NetworkAvatar.transform.parent);

        currentUnit = spawnedUnit.GetComponent<UnitAI_NewBasic>();
        // and spawn at network
        NetworkServer.Spawn(spawnedUnit,this.gameObject);
        spawnedUnit.AddComponent<UnitAddon_CorpseRemover>();
        // Set faction, and set leader
        // this script will take its attack
        currentUnit.Avatar.ChangeFaction(NetworkAvatar.faction);
        currentUnit.Avatar.SetLeader(NetworkAvatar, true);
        // Register event to death callback
        currentUnit.Avatar.OnDie += HandleUnitDie;
        // Set Network Attack
        currentUnit.Avatar.followerDamageId = followerDamageId;
        // A fresh unit gets only the current level's HP percent; OnUpdatedLevel later swaps it for
        // another level's value.
        currentUnit.Avatar.AddMaxHpPercent(hpByLevel.SafeRandomAccess(CurrentLevelToIdx()), true);
        currentUnit.Avatar.attack = damageByLevel.SafeRandomAccess(CurrentLevelToIdx());

        if (isJellyfish)
        {
            if (NetworkAvatar)
            {
                int jellyfishBonusAttack = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHBASICDAMAGE");
                currentUnit.Avatar.attack += (int)(currentUnit.Avatar.attack * jellyfishBonusAttack / 100.0f);

                int jellyfishBonusAttackSpeed = NetworkAvatar.GetCustomStatUnsafe("JELLYFISHDOUBLEATTACK");
                appliedJellyfishAttackSpeed = jellyfishBonusAttackSpeed;
                currentUnit.Avatar.AddCustomStatUnsafe("JELLYFISHDOUBLEATTACK", jellyfishBonusAttackSpeed);
            }
        }

        // Only turns chaos damage on; a fresh unit is never switched off here.
        if(chaoticMode)
        {
            currentUnit.Avatar.isForcedChaosDamage = true;
        }

        RpcSummon(spawnPos);

        return true;
    }

    [ClientRpc]
    void RpcSummon(Vector3 pos)
    {
        if (summonSound)
        {
            summonSound.transform.position = pos;
            summonSound.Play();
        }

        SpriteFx.Pool.Spawn(summonFxPrefab, pos, null);
    }

    [ClientRpc]
    void RpcDesummon(Vector3 pos)
    {
        // Play Sound effect and do something
        if (desummonSound)
        {
            desummonSound.transform.position = pos;
            desummonSound.Play();
        }

        SpriteFx.Pool.Spawn(summonFxPrefab, pos, null);
    }

    void HandleUnitDie(DamageInstance obj)
    {
        // Releases the dying unit from the player and removes this handler. currentUnit is left as
        // it is until the unit object is gone.
        currentUnit.Avatar.SetLeader(null,true);
        currentUnit.Avatar.OnDie -= HandleUnitDie;
    }

    public string GetCompanionName(int level)
    {
        return unitName.ToString();
    }

    public Sprite GetCompanionIcon(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if (unitAvatar)
            return unitAvatar.MiniFaceChipSprite;

        return null;
    }

    public string GetCompanionDescription(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if (unitAvatar)
            return unitAvatar.Name;

        return "";
    }

    public string GetCompanionParamHeader(int level)
    {
        return HPHeader.ToString() + "\n" + DamageHeader.ToString() + "\n" + ReviveTimeHeader.ToString();
    }

    public string GetCompanionParamValue(int level)
    {
        UnitAvatar unitAvatar = unitPrefab.GetComponent<UnitAvatar>();

        if(unitAvatar)
        {
            // Shows the HP the unit would have at that level, using the same percent rule as
            // AddMaxHpPercent. For example, MaxHp 100 at index 2 gives 100 + 30 = 130.
            int hp = (int)(unitAvatar.MaxHp + unitAvatar.MaxHp * hpByLevel.SafeRandomAccess(LevelToIdx(level)) / 100.0f);
            int dmg = damageByLevel.SafeRandomAccess(LevelToIdx(level));
            float res = defaultReviveTimer.time;

            // "0.#" keeps at most one decimal, so a revive time of 20 shows as "20" and 12.5 shows
            // as "12.5".
            return $"{hp}\n{dmg}\n{res:0.#}";
        }

        return "ERROR";
    }

    /// <summary>
    /// Updates the stored flag for future summons and sets or clears forced chaos damage on a live
    /// unit right away.
    /// </summary>
    public void SetChaoticMode(bool value)
    {
        chaoticMode = value;

        if(currentUnit)
        {

            if(chaoticMode)
            {
                currentUnit.Avatar.isForcedChaosDamage = true;
            }
            else
            {
                currentUnit.Avatar.isForcedChaosDamage = false;

            }
        }
    }
}
