/*
 * Turns magic casts into a charged follow-up strike. On the server, each magic cast that arrives
 * while the cooldown is ready adds a stack, starting at one and capped at maxStack, and shows a
 * HUD counter. The next direct attack on a living target spends every stack in one circular blast
 * around that target. The blast averages the avatar's highest elemental damage stats, scales the
 * result by the level percentage and the stack count, then adds the magic damage bonus and the
 * cooldown recovery speed as percentages. OnUpdate refills the cooldown, and a client RPC plays
 * the sound, effect and camera distortion for the blast.
 */
using FMOD.Studio;
using FMODUnity;
using Mirror;
using SteamworksHeathenUnofficial.SteamworksNative;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class Charm_TuningForks : Charm_Basic
{
    [Header("Value HUD")]
    public string valueHUD_ID;

    /// <summary>
    /// Percentages applied to the averaged elemental damage; 140 turns an average of 30 into 42.
    /// </summary>
    public int[] damagePercentByLevel = new int[] { 100, 140, 190, 250, 320, 400 };

    public GameObject attackFxPrefab;

    /// <summary>
    /// Gates stacking, not the blast: casts that arrive before it fills add nothing, and each
    /// counted cast restarts it.
    /// </summary>
    public Timer cooldownTimer = new Timer(3, false);

    public string damageId = "Charm_TuningForks";

    public Color damageColor = Color.red;

    /// <summary>
    /// Number of the four elemental damage stats, highest first, that are averaged; CreateAttack
    /// clamps it to 1–4 again.
    /// </summary>
    [Range(1, 4)]
    public int calculateElementalCount = 3;

    /// <summary>
    /// Reused buffer for the overlap query, so at most ten colliders are hit per blast.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[10];

    [Header("Stack")]
    public int maxStack = 5;

    [Header("Sound")]
    public EventReference attackSoundEventReference;

    /// <summary>
    /// True from the first counted cast until the blast fires; it decides whether a cast starts a
    /// new HUD counter or raises the existing one.
    /// </summary>
    private bool enhancedWeaponDamage;
    private int currentStack;

    private SkillController skillController;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (showAllLevel == false)
        {
            value = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        }
        else
        {
            value = damagePercentByLevel.SafeRandomAccess() + "→" + damagePercentByLevel.SafeRandomAccess(maxLevel);
        }

        return new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("DAMAGEPERCENT", value, GetPositiveColor(virtualLevelOffset)),
            new Loc.KeywordValue("COOLDOWN",cooldownTimer.time.ToString()),
            new Loc.KeywordValue("MAXSTACK", maxStack.ToString()),
            new Loc.KeywordValue("ELEMENTALCOUNT", calculateElementalCount.ToString())
        };
    }

    override protected void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // Cached on connect because OnEnabledEffect and OnDisabledEffect subscribe through it, so
        // connection must come before enabling.
        skillController = NetworkAvatar.GetComponent<SkillController>();   
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        skillController.OnBeginCastMagicServerside += OnBeginCastMagicServerside;

        NetworkAvatar.OnAttackUnit += HandleAttackUnit;

        // A full timer lets the first cast after enabling count at once.
        cooldownTimer.Ratio = 1f;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        skillController.OnBeginCastMagicServerside -= OnBeginCastMagicServerside;

        NetworkAvatar.OnAttackUnit -= HandleAttackUnit;

        // Disabling drops any charged stacks and their HUD, so the charge does not carry over to
        // the next enable.
        enhancedWeaponDamage = false;
        currentStack = 0;
        NetworkAvatar.DestroyEffectHUD(GetCharmHUDID());
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (!cooldownTimer.Check())
        {
            cooldownTimer.AddTimer(Time.deltaTime);
        }
    }

    /// <summary>
    /// With maxStack 5, the fifth and later counted casts keep the stack at 5 but still restart the
    /// cooldown.
    /// </summary>
    void OnBeginCastMagicServerside()
    {
        if (cooldownTimer.Check())
        {
            cooldownTimer.Ratio = 0f;

            if (enhancedWeaponDamage == false)
            {
                currentStack = 1;

                NetworkAvatar.CreateEffectHUD(valueHUD_ID, GetCharmHUDID());

                enhancedWeaponDamage = true;
            }
            else
            {
                currentStack++;
                currentStack = Mathf.Clamp(currentStack, 0, maxStack);

                NetworkAvatar.SetEffectHUDValue(GetCharmHUDID(), currentStack.ToString());
            }
        }
    }

    void HandleAttackUnit(UnitAvatar target, DamageInstance damageInstance)
    {
        if (NetworkAvatar.IsDead)
        {
            return;
        }

        if(IsEffectEnabled == false)
        {
            return;
        }

        if (enhancedWeaponDamage == false)
        {
            return;
        }

        // Only a direct attack on a target that is still alive fires the blast; other damage
        // sources leave the charge waiting.
        if (damageInstance.fromType == EDamageFromType.DirectAttack && target.IsDead == false)
        {
            // Charge and HUD are cleared before the blast is created; currentStack is passed by
            // value, so zeroing it afterwards does not change the blast.
            enhancedWeaponDamage = false;

            NetworkAvatar.DestroyEffectHUD(GetCharmHUDID());

            CreateAttack(target.transform.position, currentStack);

            currentStack = 0;
        }
    }

    void CreateAttack(Vector2 position, int stack)
    {
        RpcAttackCreated(position);

        int _calculateElementalCount = Mathf.Clamp(calculateElementalCount, 1, 4);

        List<float> customStats = new List<float>();
        customStats.Add((float)NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage));
        customStats.Add((float)NetworkAvatar.GetCustomStat(ECustomStat.FireDamage));
        customStats.Add((float)NetworkAvatar.GetCustomStat(ECustomStat.IceDamage));
        customStats.Add((float)NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage));
        // Descending sort, so the first entries are the highest stats.
        customStats.Sort((float a, float b) => { return b.CompareTo(a); });
        float sums = 0f;
        for (int i = 0; i < _calculateElementalCount; i++)
        {
            sums += customStats[i];
        }

        // Example: stats 50, 30, 10 and 0 with a count of 3 average to 30; at 140 percent and 2
        // stacks that gives 84; a magic damage bonus of 25 raises it to 105; cooldown recovery
        // speed 10 adds 10.5, for 115.5.
        float damage = sums / _calculateElementalCount;

        damage *= damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;
        damage *= stack;
        // Both bonuses are percentages of the already stacked damage, and the second is taken
        // after the first, so they compound.
        damage += damage * (NetworkAvatar.GetCustomStat(ECustomStat.MagicDamageBonus) * 0.01f);
        float addition = damage * (NetworkAvatar.GetCustomStat(ECustomStat.CooldownRecoverySpeed) * 0.01f);
        damage += addition;

        // Every collider within radius 2 that carries a Hitbox with a combat behaviour gets its
        // own damage instance, built with the hostile faction layers.
        int count = Physics2D.OverlapCircleNonAlloc(position, 2, colliders);
        for (int i = 0; i < count; i++)
        {
            Hitbox hitbox;
            if (colliders[i].TryGetComponent<Hitbox>(out hitbox))
            {
                var avatar = hitbox.GetCombatBehaviour();
                if (avatar)
                {
                    DamageInstance damageInstance = DamageInstance.GetDamage(
                        NetworkAvatar,
                        damageId,
                        avatar.transform.position,
                        NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                        damage,
                        EDamageType.Slice,
                        EDamageFromType.None,
                        Vector2.zero,
                        0,
                        0f
                        );
                    damageInstance.SetCustomColor(true, damageColor);
                    // MagicCritical is divided by 100, so a stat of 20 adds 0.2, while
                    // MagicCriticalDamageBonus is added unscaled.
                    damageInstance.criticalChancePercent += NetworkAvatar.GetCustomStat(ECustomStat.MagicCritical) / 100f;
                    damageInstance.criticalDamageRate += NetworkAvatar.GetCustomStat(ECustomStat.MagicCriticalDamageBonus);

                    avatar.ApplyDamage(damageInstance);
                }
            }
        }
    }

    /// <summary>
    /// Runs on clients; each feedback piece is skipped when its asset or the camera is missing.
    /// </summary>
    [ClientRpc]
    void RpcAttackCreated(Vector2 position)
    {
        if (!attackSoundEventReference.IsNull)
        {
            RuntimeManager.PlayOneShot(attackSoundEventReference, position);
        }

        if (attackFxPrefab)
        {
            SpriteFx.Pool.Spawn(attackFxPrefab, position);
        }

        if (GameCamera.Instance)
        {
            GameCamera.Instance.radialDistortion.Play(position, RadialDistortion.Type.VeryWeak);
        }
    }
}
