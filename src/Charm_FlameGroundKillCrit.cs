/*
 * Gives the avatar bonus critical chance for each kill made with elemental effect damage, capped
 * by a per-level limit. Enabling subscribes to the avatar's kill event and reapplies the bonus
 * earned from the kill count so far. Disabling unsubscribes and removes exactly the amount stored
 * in addedCritical. Each change first subtracts the old bonus and then adds the new one, so the
 * stat never holds two copies of it.
 */
using static Loc;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

public class Charm_FlameGroundKillCrit : Charm_Basic
{
    /// <summary>
    /// Builds the LIMIT tooltip value. For one level it is a signed number. For all levels it shows
    /// the first entry signed and the maxLevel entry unsigned, such as "+5→25" followed by "%".
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset,
        bool showAllLevel, bool ignoreAvatarStatus)
    {
        string limit;
        if (!showAllLevel)
        {
            var value = critLimitByLevel.SafeRandomAccess(LevelToIdx(level));
            limit = value.ToString("+0;-#");
        }
        else
        {
            var minValue = critLimitByLevel.SafeRandomAccess(0);
            var maxValue = critLimitByLevel.SafeRandomAccess(maxLevel);
            limit = minValue.ToString("+0;-#") + "→" + maxValue.ToString();
        }

        return new[]
        {
            new Loc.KeywordValue("LIMIT", limit + "%", Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        Debug.Log("Enabled");
        NetworkAvatar.OnKillUnit += HandleKillUnit;

        // The bonus is the kill count capped at the level's limit, times 100. With a limit of 10
        // and 3 kills, 300 is added.
        addedCritical = Mathf.Min(killCount, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx())) * 100;
        NetworkAvatar.AddCustomStat(ECustomStat.Critical, addedCritical);

        // The HUD is created only when there is a bonus and an ID is set. It shows the level's
        // limit, not the current kill count.
        if (addedCritical > 0 && critHUD_ID != null)
        {
            NetworkAvatar.CreateEffectHUD(critHUD_ID, GetCharmHUDID() + "_Crit");
            NetworkAvatar.SetEffectHUDValue(GetCharmHUDID() + "_Crit", critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx()).ToString());
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        Debug.Log("Disabled");
        NetworkAvatar.OnKillUnit -= HandleKillUnit;

        NetworkAvatar.AddCustomStat(ECustomStat.Critical, -addedCritical);
        addedCritical = 0;

        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_Crit");
    }

    private void HandleKillUnit(UnitAvatar target, DamageInstance damage)
    {
        if (NetworkAvatar.IsDead)
        {
            return;
        }

        // Only kills by elemental effect damage count. Any other kill leaves the kill count and
        // the bonus unchanged.
        if (damage.damageType == EDamageType.ElementalEffectDamage)
        {
            Debug.Log("먹구름 & 불길 둘 다");
            NetworkAvatar.AddCustomStat(ECustomStat.Critical, -addedCritical);
            killCount+= 1;
            addedCritical = Mathf.Min(killCount, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx())) * 100;
            NetworkAvatar.AddCustomStat(ECustomStat.Critical, addedCritical);

            if (addedCritical > 0)
            {
                string id = GetCharmHUDID() + "_Crit";
                NetworkAvatar.CreateEffectHUD(critHUD_ID, id);
                NetworkAvatar.SetEffectHUDValue(id, critLimitByLevel.SafeRandomAccess(CurrentLevelToIdx()).ToString());
                NetworkAvatar.SetEffectHUDFlash(id);
            }
            
        }
        
        
    }

    #region Strings

    /// <summary>
    /// Per-level cap on how many kills turn into critical chance.
    /// </summary>
    public int[] critLimitByLevel = new int[] { 5, 10, 25 };

    #endregion

    #region SyncVars

    /// <summary>
    /// The kill count keeps rising past the cap and is not reset on disable, so re-enabling
    /// restores the earned bonus.
    /// </summary>
    [SyncVar] public int killCount;
    [SyncVar] public int addedCritical;
    
    #endregion

    #region HUD

    [Header("Crit HUD")]
    public UI_EffectHUD_Basic critHUDPrefab;
    [SerializeField]
    public string critHUD_ID;

    #endregion
}
