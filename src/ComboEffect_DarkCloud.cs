using System;
using UnityEngine;

/// <summary>
/// The DARKCLOUD combo effect: it gathers dark clouds, which lightning effects add (AddCloud)
/// and use up (UseCloud). Each cloud used strikes the hostile unit nearest its avatar within
/// strikeRange with lightning, for the avatar's standard damage; OnAttackUnit tells of each unit
/// struck.
/// </summary>
public class ComboEffect_DarkCloud : ComboEffectBase
{
    public float strikeRange = 8f;
    public GameObject strikeFxPrefab;

    public Action<UnitAvatar> OnAttackUnit;

    public int CloudCount { get; private set; }

    public void AddCloud(int count)
    {
        CloudCount += count;
    }

    /// <summary>Uses up to count clouds (a companion's or the owner's); a cloud with no foe in reach stays.</summary>
    public void UseCloud(bool byCompanion, int count = 1)
    {
        for (; count > 0 && CloudCount > 0 && avatar; count--)
        {
            UnitAvatar target = PlayerInputController.SearchTargetNearestPoint(avatar, avatar.transform.position, strikeRange);
            if (!target)
            {
                return;
            }
            CloudCount--;
            SpriteFx.Pool.Spawn(strikeFxPrefab, target.transform.position);
            DamageInstance strike = DamageInstance.GetDamage(avatar, "DarkCloud", target.transform.position, avatar.GetHostileFactionLayers(EDamageFromType.None), avatar.RequestStandardDamage(), EDamageType.Normal);
            strike.elementalType = EDamageElementalType.Lightning;
            if (target.ApplyDamage(strike) == EApplyDamageResult.Success)
            {
                OnAttackUnit?.Invoke(target);
            }
        }
    }
}
