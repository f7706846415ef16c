/*
 * Summons lightning clouds when a companion led by the owner lands a lightning hit, but only while
 * the owner's DARKCLOUD combo effect is enabled. The handler checks the element, that follower's
 * cooldown and the owner's state. It then calls UseCloud once per cloud for the current level and
 * starts that follower's cooldown. OnUpdate counts the cooldowns down and drops expired ones, and
 * disabling clears them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Loc;

public class Charm_CompanionCloud : Charm_StatusInstance
{
    public int[] cloudCountByLevel = new int[] { 1, 1, 1, 2 };
    public EDamageElementalType elementalType = EDamageElementalType.Lightning;
    public float minCooldown = 0.1f;
    /// <summary>
    /// Keyed by the follower object; an entry means that follower's cooldown is still running.
    /// </summary>
    private Dictionary<UnitAvatar, float> timerByUnitId = new Dictionary<UnitAvatar, float>();
    /// <summary>
    /// Reused every frame so collecting expired entries allocates no new list.
    /// </summary>
    private List<UnitAvatar> keysToRemove = new List<UnitAvatar>();

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string cloudValue;
        if (!showAllLevel)
        {
            cloudValue = cloudCountByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            cloudValue = cloudCountByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + cloudCountByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        var keywords = new List<KeywordValue>
        {
            new KeywordValue("ELEMENTAL", string.Format("<tag=Elemental_{0}>", this.elementalType)),
            new KeywordValue("CLOUD", cloudValue),
            new KeywordValue("COOLDOWN", minCooldown.ToString("0.#"))
        };
        var baseKeywords = base.BuildKeywords(avatar, level, virtualLevelOffset, showAllLevel, ignoreAvatarStatus);
        if (baseKeywords != null)
        {
            keywords.AddRange(baseKeywords);
        }
        return keywords.ToArray();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (timerByUnitId.Count == 0)
        {
            return;
        }

        keysToRemove.Clear();
        foreach (KeyValuePair<UnitAvatar, float> pair in timerByUnitId)
        {
            // An entry that would reach zero this frame is removed rather than decremented; with
            // minCooldown 0.1 and 0.016-second frames, a lone follower's entry is removed on the
            // seventh update.
            if (pair.Value <= Time.deltaTime)
            {
                keysToRemove.Add(pair.Key); 
            }
        }

        foreach (var key in keysToRemove)
        {
            // Removal happens after the loop because changing a dictionary while enumerating it
            // throws.
            timerByUnitId.Remove(key);  
        }

        if (timerByUnitId.Count > 0)
        {
            // The keys are copied first because writing an entry while enumerating the Keys
            // collection would invalidate the enumerator.
            var keys = new List<UnitAvatar>(timerByUnitId.Keys);
            foreach (var key in keys)
            {
                timerByUnitId[key] -= Time.deltaTime; 
            }
        }
    }


    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAttackUnitAsLeader += new System.Action<UnitAvatar, UnitAvatar, DamageInstance>(this.HandleAttackUnitAsLeader);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnAttackUnitAsLeader -= new System.Action<UnitAvatar, UnitAvatar, DamageInstance>(this.HandleAttackUnitAsLeader);
        timerByUnitId.Clear();
    }

    private void HandleAttackUnitAsLeader(UnitAvatar follower, UnitAvatar target, DamageInstance instance)
    {
        if (!instance.IsSameElementalType(elementalType))
        {
            return;
        }

        // A cooldown at or below float.Epsilon counts as expired.
        if (timerByUnitId.TryGetValue(follower, out var cooldown) && cooldown > float.Epsilon)
        {
            return;
        }

        if (NetworkAvatar == null || NetworkAvatar.Inventory == null || NetworkAvatar.IsDead)
        {
            return;
        }
        var combo = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD") as ComboEffect_DarkCloud;
        if (combo != null && combo.isEnabled)
        {
            // With the default table, level indexes 0 to 2 give one cloud, and index 3 or higher
            // gives two because of clamping.
            var count = cloudCountByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
            for (int i = 0; i < count; i++)
            {
                combo.UseCloud(true);
            }
            timerByUnitId[follower] = minCooldown;
        }
    }
}
