/*
 * Grants dark clouds when a katana combo finisher hits. OnSwingCreated attaches OnAttack to
 * final-combo melee swings. OnAttack then finds the owner's enabled DARKCLOUD combo effect and
 * adds gainDarkCloudCount clouds.
 */
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonKatana_GainDarkCloudOnLastAttack : WeaponAddonCommon_StatusUnsafe
{
    public int gainDarkCloudCount = 3;

    /// <summary>
    /// Set on a hit and cleared in LateUpdate, so at most one grant happens between LateUpdates
    /// even if the finisher hits several victims at once.
    /// </summary>
    private bool isInCooldown;

    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        parent.Networkowner.OnSwingCreated += OnSwingCreated;
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        parent.Networkowner.OnSwingCreated -= OnSwingCreated;
    }

    void LateUpdate() {
        if (isInCooldown) {
            isInCooldown = false;
        }
    }

    void OnSwingCreated(bool isFinalCombo, ProjectileBase projectile) {
        if (isFinalCombo) {
            MeleeCollision collision = projectile as MeleeCollision;
            if (collision != null) {
                collision.AddAttackEvent(OnAttack);
            }
        }
    }

    void OnAttack(CombatBehaviour victim, DamageInstance damage, ProjectileBase projectile) {
        if (!isInCooldown) {
            isInCooldown = true;
            if (parent.Networkowner.unitAvatar.Inventory) {
                ComboEffectBase comboEffect = parent.Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
                // Skipped when the effect is missing or disabled, so no clouds are added unless
                // the owner's inventory has it enabled.
                if (comboEffect != null && comboEffect.isEnabled) {
                    var darkCloud = comboEffect as ComboEffect_DarkCloud;
                    if (darkCloud != null) {
                        darkCloud.AddCloud(gainDarkCloudCount);
                    }
                }
            }
        }
    }
}
