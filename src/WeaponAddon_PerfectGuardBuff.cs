using UnityEngine;

/// <summary>
/// Applies `buffPrefab` to the owner with the value 1 each time a successful guard is a perfect
/// guard; ordinary guards add nothing.
/// </summary>
public class WeaponAddon_PerfectGuardBuff : WeaponAddon
{
    public CharacterBuff buffPrefab;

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
        if (isPerfectGuard)
        {
            parent.Networkowner.unitAvatar.ApplyBuff(buffPrefab, 1);
        }
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
