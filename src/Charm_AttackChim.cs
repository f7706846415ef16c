/*
 * When the avatar applies a debuff to a target, may copy that debuff to the nearest other hostile
 * unit near that target, then plays an effect on clients. The debuff is looked up again by its id
 * string. Every debuff event that arrives outside cooldown starts a cooldown, and OnUpdate clears
 * it once cooldownTimer elapses. Enabling and disabling the effect add and remove the single event
 * subscription.
 */
using Mirror;
using UnityEngine;

public class Charm_AttackChim : Charm_StatusInstance
{
    public float[] chancePercentByLevel = new float[] { 20, 30, 40, 50 };
    public Timer cooldownTimer = new Timer(1f);
    public float sightRadius = 3f;
    private bool cooldown;
    public GameObject chimFxPrefab;
    public FMODUnity.EventReference chimFxEvent;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string percentString;
        if (!showAllLevel)
        {
            float percent = chancePercentByLevel.SafeRandomAccess(LevelToIdx(level));
            percentString = percent.ToString();
        }
        else
        {
            float minPercent = chancePercentByLevel.SafeRandomAccess(0);
            float maxPercent = chancePercentByLevel.SafeRandomAccess(maxLevel);
            percentString = $"{minPercent.ToString()}→{maxPercent}";
        }
        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("PERCENT", percentString + "%", GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("TIME", cooldownTimer.time.ToString("0.#"))
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The timer only advances while a cooldown is active.
        if (cooldown)
        {
            if (cooldownTimer.Update(Time.deltaTime))
            {
                cooldown = false;
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnAddedDebuffOnTarget += HandleAddedDebuffOnTarget;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnAddedDebuffOnTarget -= HandleAddedDebuffOnTarget;
    }

    void HandleAddedDebuffOnTarget(CharacterDebuff debuff, string arg2)
    {
        if (!NetworkAvatar || NetworkAvatar.IsDead) return;
        if (cooldown)
            return;
        // Cooldown starts before the roll, so a failed roll also uses up the window.
        cooldown = true;

        // Random.Range with floats can return 100, and the comparison uses <=. At a chance of 20,
        // values from 0 to 20 succeed.
        if (Random.Range(0, 100f) <= chancePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()))
        {
            if (debuff && debuff.NetworkTarget)
            {
                UnitAvatar target = SearchTarget(debuff.NetworkTarget, debuff.NetworkTarget.transform.position);
                if (target)
                {
                    // The event's string argument is used as the debuff id. If the lookup fails,
                    // nothing is applied and no effect plays.
                    var prefab = UnitDatabase.GetDebuff(arg2);
                    if (prefab)
                    {
                        target.ApplyDebuff(prefab, NetworkAvatar);
                        // The visual and sound effect play on every client at the new target's
                        // position.
                        RpcChimFx(target.transform.position);
                    }
                }
            }
        }
    }

    [ClientRpc]
    void RpcChimFx(Vector3 pos)
    {
        // The sprite effect and the sound are each optional and play only when assigned.
        if (chimFxPrefab)
            SpriteFx.Pool.Spawn(chimFxPrefab, pos, null).SetBodyYPos(1f);
        if (!chimFxEvent.IsNull)
            FMODUnity.RuntimeManager.PlayOneShot(chimFxEvent, pos);
    }

    /// <summary>
    /// Chooses the closest unit to aimPosition within sightRadius. The candidate must be alive,
    /// targetable, active and at YPos 5 or lower. It must not be the avatar or the original target,
    /// and it must be one the avatar's faction can attack.
    /// </summary>
    UnitAvatar SearchTarget(UnitAvatar target, Vector3 aimPosition)
    {
        UnitAvatar targetAvatar = null;
        foreach (var unit in CombatManager.Instance.AllCreatures)
        {
            if (unit && !unit.IsDead &&
                unit != NetworkAvatar &&
                unit != target &&
                !unit.canBeTarget.IsFalse() &&
                unit.TopdownActor.YPos <= 5 &&
                unit.gameObject.activeSelf &&
                CombatManager.ContainsAttackableFaction(unit.GetHostileFactionLayers(), NetworkAvatar.faction))
            {
                float distance = Vector3.Distance(unit.transform.position, aimPosition);
                if (distance <= sightRadius)
                {
                    if (targetAvatar == null)
                    {
                        targetAvatar = unit;
                    }
                    else
                    {
                        float targetDistance = Vector3.Distance(targetAvatar.transform.position, aimPosition);
                        // The strict comparison means that when two units tie on distance, the
                        // first one found is kept. The result is null if no unit qualifies.
                        if (distance < targetDistance)
                        {
                            targetAvatar = unit;
                        }
                    }
                }
            }
        }

        return targetAvatar;
    }
}
