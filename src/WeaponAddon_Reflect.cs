using UnityEngine;

/// <summary>
/// On each successful guard against a UnitAvatar, deals Slice damage back to the attacker at the
/// hit point. Guards against attacks with no origin, or with an origin that is not a UnitAvatar,
/// reflect nothing.
/// </summary>
public class WeaponAddon_Reflect : WeaponAddon
{
    public int reflectAmpPer = 200;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.OnGuardSucceeded += HandleGuard;
    }
    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.OnGuardSucceeded -= HandleGuard;
    }
    void HandleGuard(DamageInstance damage, bool isPerfectGuard)
    {
        if (damage.origin)
        {
            UnitAvatar origin = damage.origin as UnitAvatar;
            if (origin != null)
            {
                // For example, with a reflectAmpPer of 200 the multiplier is 2, and a perfect
                // guard raises it to 3; a 40-damage hit then reflects 120.
                float multi = reflectAmpPer / 100f;
                if (isPerfectGuard) multi += 1; //additional 100%

                origin.ApplyDamage(DamageInstance.GetDamage(parent.Networkowner.unitAvatar, "Weapon_Reflect", damage.damagePoint, uint.MaxValue, damage.damage * multi, EDamageType.Slice, EDamageFromType.None));
            }
        }
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
