/*
 * Queues a delayed counterattack each time the owner's guard succeeds, either with the avatar's
 * own guard or with one of its extra shields, and fires it from OnUpdate once a short per-entry
 * timer runs out. Guard handlers only record the damage, height, start point and aim point into
 * guardCounterDataList. OnUpdate later turns each due entry into an attack through
 * guardCounterFireData and removes it. Enabling the effect hooks the avatar's guard and shield
 * events and every shield already present; disabling unhooks the same set. BuildKeywords turns the
 * per-level damage ratio into display text.
 */
using System.Collections.Generic;
using UnityEngine;

public class Charm_GuardCounter : Charm_Basic
{
    /// <summary>
    /// One pending counterattack. Damage, height and positions are captured at guard time, and each
    /// entry has its own delay timer, so several guards in a row queue separate counters that fire
    /// independently.
    /// </summary>
    private class GuardCounterData
    {
        public float damage;
        public float height;
        public Vector2 startPosition;
        public Vector2 aimedPosition;
        public Timer delay = new Timer(0.025f);
    }

    [Header("Guard Counter")]
    public string damageId = "Charm_GuardCounter";
    /// <summary>
    /// Indexed by level index; a ratio of 0.5 gives half the avatar's PhysicalDamage stat and is
    /// shown as "50".
    /// </summary>
    public float[] damageRatioByLevel = new float[0];
    /// <summary>
    /// Filled by the two guard handlers and emptied by OnUpdate as each entry fires.
    /// </summary>
    private List<GuardCounterData> guardCounterDataList = new List<GuardCounterData>();
    public NewWeaponFireData guardCounterFireData;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string DAMAGERATIO;
        // A single level shows one percentage; showAllLevel shows the first and maxLevel entries
        // joined by an arrow, e.g. "20→50".
        if (!showAllLevel)
            DAMAGERATIO = (damageRatioByLevel.SafeRandomAccess(LevelToIdx(level)) * 100f).ToString();
        else
            DAMAGERATIO = (damageRatioByLevel.SafeRandomAccess(0)*100f).ToString() + "\u2192" + (damageRatioByLevel.SafeRandomAccess(maxLevel)*100f).ToString();

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DAMAGERATIO", DAMAGERATIO, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }


    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (guardCounterDataList.Count > 0)
        {
            for (int i = 0; i < guardCounterDataList.Count; i++)
            {
                // Every pending entry advances its own timer by the frame time, and only entries
                // whose timer reports done are fired.
                if (guardCounterDataList[i].delay.Update(Time.deltaTime))
                {
                    var data = guardCounterDataList[i];
                    // The entry is removed even when no fire data is assigned, so the list cannot
                    // grow without bound.
                    if (guardCounterFireData != null)
                        guardCounterFireData.CreateAttack(EDamageFromType.None, data.damage, damageId, true, NetworkAvatar, data.startPosition, data.aimedPosition, data.height);
                    // The element after the removed one shifts down into slot i, so decrementing i
                    // makes the loop visit it instead of skipping it.
                    guardCounterDataList.Remove(guardCounterDataList[i--]);
                }
            }
        }        
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnGuardSucceeded += OnGuardSucceeded;
        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;

        // Shields that existed before the effect was enabled are hooked here; shields added later
        // are hooked by OnAddSubShield.
        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnGuardSucceeded -= OnGuardSucceeded;
        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;

        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
        }
    }

    private void OnGuardSucceeded(DamageInstance damage, bool perfectGuard)
    {
        int idx = CurrentLevelToIdx();

        Vector2 applyFrom = NetworkAvatar.transform.position;

        // The counter goes toward where the avatar is looking. For an avatar at (0,0) looking at
        // (4,0), the direction normalizes to (1,0), so the start is (0.25,0) and the aim is
        // (3.25,0).
        Vector2 sourceDirection = NetworkAvatar.CurrentLookingPosition - applyFrom;
        Vector2 to = new Vector2(applyFrom.x, applyFrom.y);

        float height = NetworkAvatar.TopdownActor.CenterYPos;
        GuardCounterData newData = new GuardCounterData()
        {
            damage = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * damageRatioByLevel[idx],
            height = height,
        };
        Vector2 startPosition = to + sourceDirection.normalized * 0.25f;
        newData.startPosition = startPosition;
        newData.aimedPosition = startPosition + sourceDirection.normalized * 3f;
        guardCounterDataList.Add(newData);
    }

    private void OnGuardSucceeded_SubShield(DamageInstance damage, UnitSubShield shield)
    {
        int idx = CurrentLevelToIdx();

        Vector3 applyFrom3 = shield.transform.position;

        Vector2 sourceDirection = (Vector2)applyFrom3 - (Vector2)NetworkAvatar.transform.position;
        Vector2 to = new Vector2(applyFrom3.x, applyFrom3.y);

        float height = NetworkAvatar.TopdownActor.CenterYPos;
        GuardCounterData newData = new GuardCounterData()
        {
            damage = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage) * damageRatioByLevel[idx],
            height = height,
        };
        // A shield counter starts at the shield and travels outward along its DefenseDirection
        // rather than along the avatar's look direction.
        Vector2 startPosition = to + shield.DefenseDirection * 0.25f;
        newData.startPosition = startPosition;
        newData.aimedPosition = startPosition + shield.DefenseDirection * 3f;
        guardCounterDataList.Add(newData);
    }


    /// <summary>
    /// Shields gained while the charm is enabled are hooked here so they also trigger counters.
    /// </summary>
    private void OnAddSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
    }

    /// <summary>
    /// Unhooking a removed shield keeps it from queuing counters after it leaves the avatar.
    /// </summary>
    private void OnRemoveSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
    }
}
