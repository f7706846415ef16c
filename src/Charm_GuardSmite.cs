/*
 * Grants a temporary weapon damage bonus after a successful guard, by the avatar or one of its
 * extra shields. The bonus ends on the next attack that hits a unit, or when a 2.5-second timer
 * runs out. ApplyGuardSmite adds the per-level bonus, plays the creation sound, and attaches an
 * effect and a HUD entry. DisableGuardSmite reverses all of that, and OnUpdate and OnAttackTarget
 * both call it. The isGuardSmiteActivated flag lets only one bonus stand at a time.
 */
using FMODUnity;
using UnityEngine;

public class Charm_GuardSmite : Charm_Basic
{
    public int[] damageBonusByLevel = new int[0];


    private Timer guardSmiteTimer = new Timer(2.5f);
    /// <summary>
    /// The exact amount that was added, so removal subtracts the same value even if the level
    /// changes while the bonus is active.
    /// </summary>
    private int added;
    private bool isGuardSmiteActivated;

    public GameObject smiteFxPrefab;
    public GameObject hitFxPrefab;
    private SpriteFx fxInstance;

    public UI_EffectHUD_Basic smiteStateHUDPrefab;

    public StudioEventEmitter smiteCreateSoundEvent;
    public StudioEventEmitter smiteAttackSoundEvent;

    [Header("smiteState HUD")]
    public string smiteStateHUD_ID;

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // The timer only advances while the bonus is active, and reaching its end removes the
        // bonus.
        if (isGuardSmiteActivated && guardSmiteTimer.Update(Time.deltaTime))
            DisableGuardSmite();
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string DAMAGE;
        // A single level shows its flat bonus; showAllLevel shows the first and maxLevel values
        // joined by an arrow.
        if (!showAllLevel)
            DAMAGE = damageBonusByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        else
            DAMAGE = damageBonusByLevel.SafeRandomAccess(0).ToString() + "\u2192" + damageBonusByLevel.SafeRandomAccess(maxLevel).ToString();

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DAMAGE", DAMAGE, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.OnAttackUnit += OnAttackTarget;
        NetworkAvatar.OnGuardSucceeded += ApplyGuardSmite;
        NetworkAvatar.OnAddSubShield += OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield += OnRemoveSubShield;

        foreach(var subShield in NetworkAvatar.subShieldList)
        {
            subShield.OnGuardSucceeded += ApplyGuardSmite_SubShield;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        DisableGuardSmite();

        NetworkAvatar.OnAttackUnit -= OnAttackTarget;
        NetworkAvatar.OnGuardSucceeded -= ApplyGuardSmite;
        NetworkAvatar.OnAddSubShield -= OnAddSubShield;
        NetworkAvatar.OnRemoveSubShield -= OnRemoveSubShield;

        foreach (var subShield in NetworkAvatar.subShieldList)
        {
            subShield.OnGuardSucceeded -= ApplyGuardSmite_SubShield;
        }
    }

    private void ApplyGuardSmite(DamageInstance damage, bool perfectGuard)
    {
        // A guard while the bonus is already active is ignored entirely, so it neither stacks the
        // bonus nor restarts the timer.
        if (isGuardSmiteActivated)
            return;

        isGuardSmiteActivated = true;

        // Restarting from zero gives each new activation the full duration.
        guardSmiteTimer.SetTimer(0);
        var idx = CurrentLevelToIdx();
        added = damageBonusByLevel[idx];
        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, added);

        if (smiteCreateSoundEvent)
            smiteCreateSoundEvent.Play();

        // Any earlier effect instance is despawned first so that only one effect follows the
        // avatar.
        if(fxInstance)
        {
            fxInstance.Despawn();
        }

        fxInstance = SpriteFx.Pool.Spawn(smiteFxPrefab, NetworkAvatar.transform.position);
        fxInstance.SetParent(NetworkAvatar.transform);

        if(smiteStateHUD_ID != null)
            NetworkAvatar.CreateEffectHUD(smiteStateHUD_ID, GetCharmHUDID() + "_SmiteState");
    }

    private void ApplyGuardSmite_SubShield(DamageInstance damage, UnitSubShield subShield)
    {
        // Sub-shield guards reuse the main path and always count as non-perfect.
        ApplyGuardSmite(damage,false);
    }

    private void DisableGuardSmite()
    {
        // The guard makes repeated calls harmless, which matters because disabling the effect, the
        // timer and every attack all call this.
        if (!isGuardSmiteActivated)
            return;

        NetworkAvatar.AddCustomStat(ECustomStat.WeaponDamageBonus, - added);
        added = 0;
        isGuardSmiteActivated = false;

        if(fxInstance)
        {
            fxInstance.Despawn();
            fxInstance = null;
        }

        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID() + "_SmiteState");
    }


    private void OnAttackTarget(UnitAvatar target, DamageInstance damage)
    {
        if (isGuardSmiteActivated)
        {
            if(smiteAttackSoundEvent)
                smiteAttackSoundEvent.Play();


            if (hitFxPrefab)
                SpriteFx.Pool.Spawn(hitFxPrefab, target.transform.position).SetBodyYPos(0.4f);
        }
        // Any attack on a unit ends the bonus. The sound and hit effect play only when a bonus was
        // actually active.
        DisableGuardSmite();
    }

    private void OnAddSubShield(UnitSubShield shield)
    {
        // Shields added while enabled also trigger the bonus.
        shield.OnGuardSucceeded += ApplyGuardSmite_SubShield;
    }

    private void OnRemoveSubShield(UnitSubShield shield)
    {
        shield.OnGuardSucceeded -= ApplyGuardSmite_SubShield;
    }
}
