/*
 * Adds `guardResistPercent` to the owner's GuardResist stat while enabled and subtracts it when
 * disabled. If a sprite is set, it replaces the guard-angle UI sprite and is cleared again with
 * null on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponAddon_GuardResist : WeaponAddon
{
    public int guardResistPercent = 50;
    public Sprite sprite;

    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        UnitAvatar avatar = parent.Networkowner.unitAvatar;
        avatar.AddCustomStat(ECustomStat.GuardResist, guardResistPercent);

        if (sprite != null) avatar.SetGuardAngleUICustomSprite(sprite);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        UnitAvatar avatar = parent.Networkowner.unitAvatar;
        avatar.AddCustomStat(ECustomStat.GuardResist, -guardResistPercent);

        if (sprite != null) avatar.SetGuardAngleUICustomSprite(null);
    }

    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
