using System;
using Mirror;

/// <summary>
/// The player's spell caster. Casts play through castBehaviour (the weapon controller);
/// OnBeginCastMagicServerside is raised on the server when a cast begins.
/// </summary>
public class SkillController : NetworkBehaviour
{
    public ICastAnimation castBehaviour;
    public Action OnBeginCastMagicServerside;

    /// <summary>
    /// A quick cast begins at once, so the channelling motion is not played.
    /// </summary>
    public void SkipCastMotion()
    {
        if (castBehaviour is WeaponControllerSimple weaponController)
        {
            weaponController.SetAnimationBool(AnimHashContainer.Instance.WeaponMagic_ChannelingHash, false);
        }
    }
}
