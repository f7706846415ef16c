/*
 * Reflects damage back at whoever lands a parried hit on the wearer. The handler is bound to the
 * avatar's parry event only while the effect is enabled. On each parry it deals a flat amount plus
 * a level-based percentage of the avatar's highest elemental damage stat to the attacking unit,
 * tinted with its own colour.
 */
using SteamworksHeathenUnofficial.SteamworksNative;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class Charm_VenomSporePouch : Charm_Basic
{
    [Header("Venom")]
    public int defaultDamageReflect = 20;
    /// <summary>
    /// Percent of the highest of physical, fire, ice and lightning damage that is added to
    /// defaultDamageReflect.
    /// </summary>
    public int[] statPercentByLevel = new int[] { 30, 60, 90, 120, 150 };
    public string damageId = "Charm_VenomSporePouch";

    public Color color = new Color(0.627f, 0.271f, 0.792f, 1.000f);

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (showAllLevel == false)
        {
            value = statPercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString() + "%";
        }
        else
        {
            value = statPercentByLevel.SafeRandomAccess() + "→" + statPercentByLevel.SafeRandomAccess(maxLevel) + "%";
        }

        return new Loc.KeywordValue[] { new Loc.KeywordValue("DEFAULT_DAMAGE", defaultDamageReflect.ToString()), new Loc.KeywordValue("HIGHEST_STAT", value, GetPositiveColor(virtualLevelOffset)) };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnParry += OnParry;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnParry -= OnParry;
    }

    void OnParry(DamageInstance damage)
    {
        // Parries with no damage or no source, or while the wearer is missing or dead, reflect
        // nothing.
        if(damage == null 
            || damage.origin == null)
        {
            return;
        }
        if (NetworkAvatar == null || NetworkAvatar.IsDead)
        {
            return;
        }

        UnitAvatar unitAvatar;
      
        // Only origins that are unit avatars can be hit back; any other origin is ignored.
        if((unitAvatar = damage.origin as UnitAvatar) != null)
        {
            int maxValue = Mathf.Max(new int[] { NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage), NetworkAvatar.GetCustomStat(ECustomStat.FireDamage), NetworkAvatar.GetCustomStat(ECustomStat.IceDamage), NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage) });

            // With a default of 20, a highest stat of 40 and 60 percent, the hit deals 20 + 40 ×
            // 60 / 100 = 44.
            float deal = defaultDamageReflect + maxValue * statPercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) / 100f;

            // The layer mask has every bit set, rather than the hostile faction layers, and the
            // hit is aimed at the attacker's position.
            DamageInstance damageInstance = DamageInstance.GetDamage(
                NetworkAvatar,
                damageId,
                unitAvatar.transform.position,
                uint.MaxValue,
                deal,
                EDamageType.Projectile,
                EDamageFromType.None,
                Vector2.zero,
                0,
                0f
                );
            damageInstance.SetCustomColor(true, color);

            unitAvatar.ApplyDamage(damageInstance);
        }
    }
}
