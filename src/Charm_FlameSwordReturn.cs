/*
 * Adds 1 to the FLAMESWORDRETURN custom stat while enabled and removes it on disable. Because it
 * is a count, several sources stack and each removes only its own share.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlameSwordReturn : Charm_StatusInstance
{
    #region Buff
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        if (NetworkAvatar)
        {
            this.NetworkAvatar.AddCustomStatUnsafe("FLAMESWORDRETURN", 1);
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        if (NetworkAvatar)
        {
            this.NetworkAvatar.AddCustomStatUnsafe("FLAMESWORDRETURN", -1);
        }
    }

    #endregion
}
