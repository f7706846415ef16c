/// <summary>
/// While enabled, this charm adds one to the avatar's EXECUTION stat and removes it on disable, so
/// the two calls must stay paired.
/// </summary>
public class Charm_ScytheOfBerut : Charm_StatusInstance
{
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
        NetworkAvatar.AddCustomStat(ECustomStat.EXECUTION, 1);
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        NetworkAvatar.AddCustomStat(ECustomStat.EXECUTION, -1);
    }
}
