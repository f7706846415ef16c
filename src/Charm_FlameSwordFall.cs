/*
 * An active skill that recalls all flame swords, with a cooldown tracked on the client.
 * FireCasting starts the cooldown, Update_Client advances it and GetCooldownRatio reports the
 * remaining fraction for display.
 */
using System;
using Cysharp.Threading.Tasks;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlameSwordFall : Charm_Active
{
    protected override void Update_Client()
    {
        base.Update_Client();

        // Counts only after a cast and resets both the flag and the timer when done.
        if (chance.IsFalse())
        {
            currentCooldownTimer += Time.deltaTime;
            if (currentCooldownTimer >= currentCooldownTime)
            {
                chance = true;
                currentCooldownTimer = 0f;
            }
        }
    }

    /// <summary>
    /// Returns the per-level cooldown and reports that it changes with level.
    /// </summary>
    public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = true;
        return cooldownTimeByLevel.SafeRandomAccess(LevelToIdx(level));
    }

    /// <summary>
    /// Goes from 1 right after a cast down toward 0, and is 0 when ready. With an 11 second
    /// cooldown and 5.5 seconds elapsed it returns 0.5.
    /// </summary>
    public override float GetCooldownRatio()
    {
        return chance ? 0f : 1f - (currentCooldownTimer / currentCooldownTime);
    }

    /// <summary>
    /// The cooldown length is captured at cast time, so a level change mid-cooldown doesn't alter
    /// it.
    /// </summary>
    private float currentCooldownTime = 0f;
    private float currentCooldownTimer = 0f;

    public override void FireCasting(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        if (chance.IsFalse())
        {
            return;
        }

        try
        {
            if (!NetworkAvatar || NetworkAvatar.IsDead)
            {
                return;
            }

            // With the effect disabled, shows a failure message and spends no cooldown.
            if (!IsEffectEnabled)
            {
                UIManager.Instance.GetElement<UI_SystemMessage>().Open(
                    Loc._(string.Format($"SystemMessage_UseSkill{ECanUseSkillResult.Failed_Common}")),
                    2.5f);
                return;
            }

            // The cooldown starts before the recall, even if no flame sword combo is found.
            chance = false;
            currentCooldownTime = cooldownTimeByLevel.SafeRandomAccess(CurrentLevelToIdx());
            currentCooldownTimer = 0f;

            if (NetworkAvatar && NetworkAvatar.Inventory)
            {
                var comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("FLAMESWORD");
                // Recalls only when the combo exists and is enabled.
                if (comboEffectBase != null && comboEffectBase.isEnabled)
                {
                    if (comboEffectBase is ComboEffect_FlameSword flameSword)
                    {
                        flameSword.ReturnAllSwordClientside();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any exception is logged rather than passed on.
            Debug.LogError(e);
        }
    }


    #region Flag

    bool chance = true;
    [Header("Flag")]
    public float[] cooldownTimeByLevel = new[] { 15f, 13f, 11f, 9f, 7f };

    #endregion
}
