/*
 * A trade-off charm. Damage the owner receives from minibosses rises by receiveMoreDmgFromMiniboss
 * percent, while the owner's all-damage bonus grows with the dungeon's miniboss kill count. Once a
 * second, OnUpdate reads MiniBossKillCount. When the count or the level index has changed, it
 * removes the old bonus, stores the new one in the synced added field, applies it again and
 * refreshes the HUD value. Enabling also raises COUNTMINIBOSSKILL and creates the HUD; disabling
 * reverses all of this.
 */
using UnityEngine;
using Mirror;

public class Charm_MiniBossFight : Charm_Basic
{
    public int                      receiveMoreDmgFromMiniboss = 20;
    public int[]                    addDamageByLevel = new int[] { 5, 15 };

    /// <summary>
    /// The bonus currently applied to AllDamageBonus, kept so the same amount can be subtracted
    /// before replacing it or on disable. It is synced so clients see the value.
    /// </summary>
    [SyncVar]
    public int                      added;
    public int Networkadded { get => added; set => added = value; }
    Timer updateTimer = new Timer(1f);
    int currentCount;
    /// <summary>
    /// Set to -1 on disable, so the first update after re-enabling recomputes the bonus even if the
    /// kill count is unchanged.
    /// </summary>
    int currentIdx;

    [Header("Value HUD")]
    public UI_EffectHUD_Basic valueHUDPrefab;
    public string valueHUD_ID;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string attackValue;
        if (showAllLevel == false)
        {
            attackValue = ArrayExtensions.SafeRandomAccess(addDamageByLevel, LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#");
        }
        else
        {
            attackValue = ArrayExtensions.SafeRandomAccess(addDamageByLevel, 0, ArrayExtensions.ERandomAccessType.Clamp).ToString("+0;-#") + "→" + ArrayExtensions.SafeRandomAccess(addDamageByLevel, maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("RECEIVE", receiveMoreDmgFromMiniboss.ToString() + "%", GetNegativeColor(0)),
            new Loc.KeywordValue("DAMAGE", attackValue + "%", GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (updateTimer.Update(Time.deltaTime))
        {
            int count;
            // With no DungeonManager or no MiniBossKillCount entry, the bonus keeps its last
            // value.
            if (DungeonManager.Instance && DungeonManager.Instance.dungeonEnvironment.TryGetValue("MiniBossKillCount", out count))
            {
                if (currentCount != count || currentIdx != CurrentLevelToIdx())
                {
                    currentIdx = CurrentLevelToIdx();
                    currentCount = count;

                    NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -added);
                    // Example: at index 1 with 3 miniboss kills, added becomes 15 * 3 = 45.
                    Networkadded = ArrayExtensions.SafeRandomAccess(addDamageByLevel, currentIdx, ArrayExtensions.ERandomAccessType.Clamp) * count;
                    NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, added);

                    var hudID = GetCharmHUDID() + "_Value";
                    NetworkAvatar.SetEffectHUDValue(hudID, added.ToString());
                    NetworkAvatar.SetEffectHUDFlash(hudID);
                }
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.AddCustomStatUnsafe("COUNTMINIBOSSKILL", 1);
        NetworkAvatar.OnCalculateDamage += HandleDamageFromMiniboss;

        var hudID = GetCharmHUDID() + "_Value";
        NetworkAvatar.CreateEffectHUD(valueHUD_ID, hudID);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.AddCustomStatUnsafe("COUNTMINIBOSSKILL", -1);
        NetworkAvatar.OnCalculateDamage -= HandleDamageFromMiniboss;
        NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -added);
        Networkadded = 0;

        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_Value");
        currentIdx = -1;
    }

    void HandleDamageFromMiniboss(DamageInstance instance)
    {
        var unit = instance.origin as UnitAvatar;
        // The (object) cast skips Unity's null override; origins that are not units are ignored.
        if ((object)unit != null && unit.monsterType == EMonsterType.Miniboss)
        {
            // Example: with the default 20, a 200-damage hit from a miniboss gains 40 and becomes
            // 240.
            float p = instance.damage * (receiveMoreDmgFromMiniboss / 100f);
            instance.damage += p;
        }
    }
}
