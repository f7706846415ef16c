/*
 * While the charm is active, makes the dark-cloud combo effect apply the burn debuff prefab to
 * every unit it attacks, with this avatar passed as the source. The combo is looked up once, on
 * enable. The stored reference lets disable unsubscribe from that same instance.
 */
using UnityEngine;

public class Charm_BlazingStormcloud : Charm_StatusInstance
{
    public CharacterDebuff_Burn debuffPrefab;

    /// <summary>
    /// Set only when the hook was attached; null means disable has nothing to undo.
    /// </summary>
    private ComboEffect_DarkCloud darkCloudEffect;

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if ((bool)NetworkAvatar && (bool)NetworkAvatar.Inventory)
        {
            ComboEffectBase comboEffectBase = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
            if (comboEffectBase != null && comboEffectBase.isEnabled)
            {
                if (comboEffectBase is ComboEffect_DarkCloud comboEffect_DarkCloud)
                {
                    darkCloudEffect = comboEffect_DarkCloud;
                    darkCloudEffect.OnAttackUnit += InflictBurn;
                }
            }
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if ((bool)darkCloudEffect)
        {
            darkCloudEffect.OnAttackUnit -= InflictBurn;
            darkCloudEffect = null;
        }
    }

    private void InflictBurn(UnitAvatar target)
    {
        target.ApplyDebuff(debuffPrefab, NetworkAvatar);
    }
}
