/*
 * Applies buffPrefab to the avatar whenever a guard succeeds, with a buff value read from the
 * current level. Guards count whether the avatar blocks directly or one of its sub-shields blocks.
 * Enabling the effect hooks the avatar's guard event, its sub-shield add and remove events, and
 * every sub-shield already present. This means shields added later get hooked and removed shields
 * get unhooked. Disabling reverses each subscription so that no handler stays attached.
 */
using Mirror;
using UnityEngine;

public class Charm_AddBuffFromBlocking : Charm_Basic
{
    public bool onOnlyPerfectGuard;
    public CharacterBuff buffPrefab;
    public GameObject activateFxPrefab;
    public GameObject inactivateFxPrefab;
    public FMODUnity.StudioEventEmitter activateSoundEvent;
    public FMODUnity.StudioEventEmitter inactivateSoundEvent;
    public int[] basicAttackDamageByLevel = new int[] {  10, 20, 30, 40  };

    /// <summary>
    /// TIME comes from the buff's default duration. "+0;-#" turns 10 into "+10" and -5 into "-5".
    /// With showAllLevel, the text reads first→max, for example "+10→40", and the maximum has no
    /// sign.
    /// </summary>
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string basicValueString;
        if (!showAllLevel)
        {
            int basicValue = basicAttackDamageByLevel.SafeRandomAccess(LevelToIdx(level));
            basicValueString = basicValue.ToString("+0;-#");
        }
        else
        {
            int minBasicValue = basicAttackDamageByLevel.SafeRandomAccess(0);
            int maxBasicValue = basicAttackDamageByLevel.SafeRandomAccess(maxLevel);
            basicValueString = $"{minBasicValue.ToString("+0;-#")}→{maxBasicValue}";
        }
        return new Loc.KeywordValue[] {
                new Loc.KeywordValue("TIME", buffPrefab.defaultDuration.ToString("0.#")),
                new Loc.KeywordValue("BASIC_ATTACK_DAMAGE", basicValueString, GetPositiveColor(virtualLevelOffset))
        };
    }

    /// <summary>
    /// Sub-shield guards always arrive here with perfectGuard false, so when onOnlyPerfectGuard is
    /// set, only the avatar's own perfect guards grant the buff.
    /// </summary>
    void OnGuardSucceeded(DamageInstance damage, bool perfectGuard)
    {
        if (onOnlyPerfectGuard && !perfectGuard)
            return;

        int v = basicAttackDamageByLevel.SafeRandomAccess(CurrentLevelToIdx());
        NetworkAvatar.ApplyBuff(buffPrefab, v);
    }

    void OnGuardSucceeded_SubShield(DamageInstance damage, UnitSubShield shield)
    {
        OnGuardSucceeded(damage, false);
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnGuardSucceeded += OnGuardSucceeded;
        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;
        // Shields that exist before enabling never raise OnAddSubShield, so they are hooked here
        // directly.
        foreach (var shield in NetworkAvatar.subShieldList)
            shield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnGuardSucceeded -= OnGuardSucceeded;
        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;
        // Unhooks the shields that are still attached. Shields removed earlier were already
        // unhooked by OnRemoveSubShield.
        foreach (var shield in NetworkAvatar.subShieldList)
            shield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
    }

    void OnAddSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded += OnGuardSucceeded_SubShield;
    }

    void OnRemoveSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded -= OnGuardSucceeded_SubShield;
    }
}
