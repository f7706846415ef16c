/*
 * A companion charm that keeps a mini ballista unit beside the owner. Enabling resets the revive
 * timer and summons at once. While no unit exists, OnUpdate advances the timer, sped up by
 * FOLLOWERREVIVE, and summons again when it elapses. The owner's death or disabling the charm
 * desummons the unit. Summon spawns the prefab on the server, gives it the owner's faction and
 * leadership, sets its bullet count from the level, and hooks its hits to a chance of adding
 * dark-cloud stacks. The ICompanionCharm members build UI text from the prefab.
 */
using UnityEngine;
using Mirror;


public class Charm_MiniBallista : Charm_Basic, ICompanionCharm
{
    #region UI
    public LocalizedString          unitName = new LocalizedString("Companion_MiniBallista");
    public LocalizedString          HPHeader = new LocalizedString("UI_CompanionParam_HP");
    public LocalizedString          DamageHeader = new LocalizedString("UI_CompanionParam_Damage");
    public LocalizedString          BulletCountHeader = new LocalizedString("UI_CompanionParam_BulletCount");
    public LocalizedString          ReviveTimeHeader = new LocalizedString("UI_CompanionParam_ReviveTime");
    #endregion


    public string                   followerDamageId = "Charm_MiniBallista";
    public FMODUnity.StudioEventEmitter summonSound;
    public FMODUnity.StudioEventEmitter desummonSound;
    public FMODUnity.StudioEventEmitter reviveSound;
    public GameObject               summonFxPrefab;
    public GameObject               unitPrefab;
    /// <summary>
    /// Looked up by level index with clamping, so indices past the end use the last value, 5.
    /// </summary>
    public int[]                    bulletCountByLevel = new int[] { 1, 3, 5 };
    /// <summary>
    /// Percent chance per companion hit to add one dark cloud. It is compared against
    /// Random.Range(0, 100), which returns 0 to 99, so 100 always succeeds.
    /// </summary>
    public int[]                    addCloudPercentByLevel = new int[] { 20, 40, 60, 80, 100 };
    public Timer                    defaultReviveTimer = new Timer(20.0f);

    /// <summary>
    /// Null while no companion exists; OnUpdate checks it to decide whether to run the revive
    /// timer.
    /// </summary>
    UnitAI_NewBasic                 currentUnit;
    /// <summary>
    /// Null when the prefab lacks the component, in which case bullet counts and guard-triggered
    /// shots are skipped.
    /// </summary>
    Unit_MiniBallista               ballista;
    /// <summary>
    /// Remembered so that every newly summoned unit gets forced chaos damage, not only the one
    /// alive when SetChaoticMode ran.
    /// </summary>
    bool                            chaoticMode;


    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string cloudValue;
        if (showAllLevel == false)
        {
            cloudValue = ArrayExtensions.SafeRandomAccess(addCloudPercentByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            cloudValue = ArrayExtensions.SafeRandomAccess(addCloudPercentByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + ArrayExtensions.SafeRandomAccess(addCloudPercentByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        string counts;
        if (showAllLevel == false)
        {
            counts = ArrayExtensions.SafeRandomAccess(bulletCountByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            counts = ArrayExtensions.SafeRandomAccess(bulletCountByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + ArrayExtensions.SafeRandomAccess(bulletCountByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("PERCENT", cloudValue, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("COUNT", counts, GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Desummon does nothing once currentUnit is null, so while the owner stays dead this
        // repeats without effect.
        if (NetworkAvatar.IsDead)
        {
            Desummon();
            return;
        }

        if (currentUnit == null)
        {
            // Example: a FOLLOWERREVIVE of 50 gives a factor of 1.5, so the 20-second timer
            // elapses after about 13.3 seconds.
            float additionalSpeed = 1f + NetworkAvatar.GetCustomStatUnsafe("FOLLOWERREVIVE") / 100f;
            if (defaultReviveTimer.Update(Time.deltaTime * additionalSpeed))
            {
                Summon();
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        defaultReviveTimer.SetTimer(0f);

        Summon();
        NetworkAvatar.OnGuardSucceeded += OnGuardSucceeded;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        Desummon();
        NetworkAvatar.OnGuardSucceeded -= OnGuardSucceeded;
    }

    /// <summary>
    /// Every successful guard, perfect or not, fires an extra ballista shot while
    /// ENHANCEDMINIBALLISTA is positive.
    /// </summary>
    void OnGuardSucceeded(DamageInstance instance, bool perfect)
    {
        if (ballista != null && NetworkAvatar.GetCustomStatUnsafe("ENHANCEDMINIBALLISTA") > 0)
        {
            ballista.Attack();
        }
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // A level change refills the living companion's HP and updates its bullet count; with no
        // companion, the new level applies at the next Summon.
        if (currentUnit)
        {
            currentUnit.Avatar.HealPercent(100f, true);

            if(ballista)
            {
                ballista.bulletCount = ArrayExtensions.SafeRandomAccess(bulletCountByLevel, LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp);
            }
        }
    }

    void Summon()
    {
        // Spawns at a random point within one unit of the owner.
        Vector3 pos = NetworkAvatar.transform.position + (Vector3)Random.insideUnitCircle;
        GameObject obj = GameObject.Instantiate(unitPrefab, pos, Quaternion.identity);
        // Passing gameObject gives the connection that owns this charm's object authority over the
        // spawned unit.
        NetworkServer.Spawn(obj, gameObject);

        ballista = obj.GetComponent<Unit_MiniBallista>();

        currentUnit = obj.GetComponent<UnitAI_NewBasic>();
        currentUnit.Avatar.ChangeFaction(NetworkAvatar.faction);
        currentUnit.Avatar.SetLeader(NetworkAvatar, true);
        currentUnit.Avatar.OnAttackUnit += AddCloud;
        // Death leads to Desummon, which destroys the unit and clears currentUnit, so the revive
        // timer starts running again.
        currentUnit.Avatar.OnDie += DestroyUnitOnDie;

        currentUnit.Avatar.followerDamageId = followerDamageId;
        if(chaoticMode)
        {
            currentUnit.Avatar.isForcedChaosDamage = true;
        }

        if (ballista)
        {
            ballista.bulletCount = ArrayExtensions.SafeRandomAccess(bulletCountByLevel, CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
        }

        RpcSummon(pos);
    }

    void Desummon()
    {
        if (currentUnit)
        {
            // The effect RPC is sent before destruction so clients get the unit's last position.
            RpcDesummon(currentUnit.transform.position);

            currentUnit.Avatar.OnDie -= DestroyUnitOnDie;
            currentUnit.Avatar.SetLeader(null, true);
            NetworkServer.Destroy(currentUnit.gameObject);
            currentUnit = null;
        }
    }

    [ClientRpc]
    void RpcSummon(Vector3 pos)
    {
        if(summonSound)
        {
            summonSound.transform.position = pos;
            summonSound.Play();
        }

        SpriteFx.Pool.Spawn(summonFxPrefab, pos, null);
    }

    [ClientRpc]
    void RpcDesummon(Vector3 pos)
    {
        if (desummonSound)
        {
            desummonSound.transform.position = pos;
            desummonSound.Play();
        }

        // The desummon effect reuses the summon effect prefab.
        SpriteFx.Pool.Spawn(summonFxPrefab, pos, null);
    }

    void DestroyUnitOnDie(DamageInstance damage)
    {
        Desummon();
    }

    void AddCloud(UnitAvatar target, DamageInstance damage)
    {
        // Dummy targets never add clouds. The (object) cast compares the plain reference and skips
        // Unity's overloaded null check.
        if ((object)target != null && target.monsterType == EMonsterType.Dummy) return;

        if (Random.Range(0, 100) < ArrayExtensions.SafeRandomAccess(addCloudPercentByLevel, CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp))
        {
            if (NetworkAvatar && NetworkAvatar.Inventory)
            {
                var comboEffect = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
                // Clouds are added only while the owner has an enabled DARKCLOUD combo effect that
                // is a ComboEffect_DarkCloud.
                if (comboEffect != null && comboEffect.isEnabled)
                {
                    var cloudEffect = comboEffect as ComboEffect_DarkCloud;
                    cloudEffect?.AddCloud(1);
                }
            }
        }
    }

    #region ICompanionCharm
    public string GetCompanionName(int level)
    {
        return unitName.ToString();
    }

    public Sprite GetCompanionIcon(int level)
    {
        var unit = unitPrefab.GetComponent<UnitAvatar>();
        if (unit)
        {
            return unit.MiniFaceChipSprite;
        }

        return null;
    }

    public string GetCompanionDescription(int level)
    {
        // The companion has no description text.
        return "";
    }

    public string GetCompanionParamHeader(int level)
    {
        return HPHeader.ToString() + "\n" + DamageHeader.ToString() + "\n" + BulletCountHeader.ToString() + "\n" + ReviveTimeHeader.ToString();
    }

    public string GetCompanionParamValue(int level)
    {
        var unit = unitPrefab.GetComponent<UnitAvatar>();
        if(unit)
        {
            int hp = (int)unit.MaxHp;
            int atk = unit.attack;
            int bullets = ArrayExtensions.SafeRandomAccess(bulletCountByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp);
            float revive = defaultReviveTimer.time;

            // The four lines match the headers: prefab max HP, prefab attack, bullets for the
            // given level, and the timer's base time with at most one decimal. FOLLOWERREVIVE is
            // not applied here.
            return string.Format("{0}\n{1}\n{2}\n{3:0.#}", hp, atk, bullets, revive);
        }

        // Returned when the prefab has no UnitAvatar.
        return "ERROR";
    }
    #endregion

    public void SetChaoticMode(bool value)
    {
        chaoticMode = value;

        // Applies at once to a living unit; later units get the setting in Summon.
        if(currentUnit)
        {
            if (chaoticMode)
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
