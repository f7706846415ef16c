/*
 * Raises ice damage against targets that already carry the FROSTBITE debuff. It hooks two
 * pre-damage events of the avatar: one for its own attacks and one raised as leader for attacks
 * made by its followers. Both handlers run the same check and scale the damage in place before it
 * is applied. The hooks stay bound from connect to disconnect, so each handler tests
 * IsEffectEnabled itself.
 */
using SteamworksHeathenUnofficial.SteamworksNative;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;


public class Charm_WarmGlove : Charm_Basic
{
    /// <summary>
    /// Percent added to ice damage on frostbitten targets; the handlers index it directly, so the
    /// current level index must stay below its length.
    /// </summary>
    public int[] damageBonusByLevel = new int[] { 10, 20, 30 };

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (showAllLevel == false)
        {
            value = damageBonusByLevel.SafeRandomAccess(LevelToIdx(level)).ToString() + "%";
        }
        else
        {
            value = damageBonusByLevel.SafeRandomAccess() + "%→" + damageBonusByLevel.SafeRandomAccess(maxLevel) + "%";
        }

        return new Loc.KeywordValue[] { new Loc.KeywordValue("DAMAGEBONUS", value, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // Subscribed on connect rather than on enable, which is why the handlers must check
        // IsEffectEnabled.
        NetworkAvatar.OnAttackUnitBeforeOperation_AsLeader += OnAttackUnitBeforeOperation_AsLeader;
        NetworkAvatar.OnAttackUnitBeforeOperation += OnAttackUnitBeforeOperation;

    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnAttackUnitBeforeOperation_AsLeader -= OnAttackUnitBeforeOperation_AsLeader;
        NetworkAvatar.OnAttackUnitBeforeOperation -= OnAttackUnitBeforeOperation;

    }

    /// <summary>
    /// Covers attacks made by a follower while this avatar leads; the follower argument is not
    /// consulted, only the target and the damage.
    /// </summary>
    void OnAttackUnitBeforeOperation_AsLeader(UnitAvatar follower, UnitAvatar target, DamageInstance damageInstance)
    {
        if (NetworkAvatar.IsDead)
        {
            return;
        }

        if (IsEffectEnabled == false)
        {
            return;
        }

        if (damageInstance.IsSameElementalType(EDamageElementalType.Ice))
        {
            bool isFrosbite = false;
            // Null debuff entries are skipped, and the scan stops at the first FROSTBITE.
            foreach (var debuff in target.Debuffs)
            {
                if (debuff)
                {
                    if(debuff.ID == "FROSTBITE")
                    {
                        isFrosbite = true;

                        break;
                    }
                }
            }

            if(isFrosbite)
            {
                // Changes the instance before its damage is resolved: 100 damage at a 20 percent
                // bonus becomes 120.
                damageInstance.damage += damageInstance.damage * damageBonusByLevel[CurrentLevelToIdx()] / 100f;
            }
        }
    }

    /// <summary>
    /// Same rule for the avatar's own attacks.
    /// </summary>
    void OnAttackUnitBeforeOperation(UnitAvatar target, DamageInstance damageInstance)
    {
        if (NetworkAvatar.IsDead)
        {
            return;
        }

        if (IsEffectEnabled == false)
        {
            return;
        }

        if(damageInstance.IsSameElementalType(EDamageElementalType.Ice))
        {
            bool isFrosbite = false;
            foreach (var debuff in target.Debuffs)
            {
                if(debuff)
                {
                    if (debuff.ID == "FROSTBITE")
                    {
                        isFrosbite = true;

                        break;
                    }
                }
            }

            if(isFrosbite)
            {
                damageInstance.damage += damageInstance.damage * damageBonusByLevel[CurrentLevelToIdx()] / 100f;
            }
        }
    }
}
