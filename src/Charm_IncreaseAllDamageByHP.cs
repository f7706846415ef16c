/*
 * Grants an all-damage bonus, set by the charm's level, whenever the avatar's HP is at or above
 * overHpPercent of its maximum. The server-side HP event re-evaluates the condition, removing the
 * bonus already applied before possibly adding the current one, so the stat always carries exactly
 * enabledValue from this charm. Transitions open or close a ring UI on the owning client, directly
 * when this instance is owned and through a TargetRpc otherwise, and show or hide the effect HUD.
 */
using UnityEngine;
using Mirror;

public class Charm_IncreaseAllDamageByHP : Charm_Basic
{
    /// <summary>
    /// Bonus percent per level index; levels map to indices through LevelToIdx or
    /// CurrentLevelToIdx.
    /// </summary>
    public int[] damagePercentByLevel = new int[] { 10, 20, 25, 30 };

    public int overHpPercent = 75;

    private bool isEnabled;
    /// <summary>
    /// The exact amount currently added to AllDamageBonus, kept so the same amount can be
    /// subtracted later.
    /// </summary>
    private int enabledValue = 0;

    public override bool Weaved() { return true; }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string str;
        if (!showAllLevel)
            str = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("+0;-#");
        else
            str = damagePercentByLevel.SafeRandomAccess(0).ToString("+0;-#") + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();
        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("HP",overHpPercent.ToString()),
            new Loc.KeywordValue("DAMAGE",str, GetPositiveColor(virtualLevelOffset)),
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnHpChangedServerside += UpdateEffect;
        // Evaluates at once, so the bonus applies immediately if HP is already high.
        UpdateEffect(NetworkAvatar.hp);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.OnHpChangedServerside -= UpdateEffect;
        // Subtracts whatever bonus is applied, which is 0 when inactive.
        NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -enabledValue);
        enabledValue = 0;
        isEnabled = false;
        RemoveEffectHUD();
        if (base.isOwned)
            UIManager.Instance.GetElement<UI_BlueRingEffect>().Close();
        else
            TargetSetEffectUI(NetworkAvatar.connectionToClient, false);
    }

    public override void CreateEffectHUD()
    {
        // Keeps the HUD hidden while HP is below the threshold.
        if (isEnabled)
            base.CreateEffectHUD();
    }

    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);
        // Swaps the old level's bonus for the new level's value, but only while the bonus is
        // active.
        if (isEnabled)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -enabledValue);
            enabledValue = damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx());
            NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, enabledValue);
        }
    }

    private void UpdateEffect(float h)
    {
        bool diff = isEnabled;
        if (isEnabled)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, -enabledValue);
            enabledValue = 0;
            isEnabled = false;
        }
        // Example: with MaxHp 200 and overHpPercent 75 the bonus needs h of at least 150; at 149
        // it drops.
        if (h / (float)NetworkAvatar.MaxHp >= overHpPercent / 100f)
        {
            isEnabled = true;
            enabledValue = damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx());
            NetworkAvatar.AddCustomStat(ECustomStat.AllDamageBonus, enabledValue);
        }
        // diff holds the state from before this call, so the UI and HUD change only on real
        // transitions, not on every HP update.
        if (diff != isEnabled)
        {
            if (isEnabled)
            {
                if (base.isOwned)
                    UIManager.Instance.GetElement<UI_BlueRingEffect>().Open();
                else
                    TargetSetEffectUI(NetworkAvatar.connectionToClient, true);
                CreateEffectHUD();
            }
            else
            {
                if (base.isOwned)
                    UIManager.Instance.GetElement<UI_BlueRingEffect>().Close();
                else
                    TargetSetEffectUI(NetworkAvatar.connectionToClient, false);
                RemoveEffectHUD();
            }
        }
    }

    [TargetRpc]
    public void TargetSetEffectUI(NetworkConnectionToClient conn, bool value)
    {
        if (value)
            UIManager.Instance.GetElement<UI_BlueRingEffect>().Open();
        else
            UIManager.Instance.GetElement<UI_BlueRingEffect>().Close();
    }
}
