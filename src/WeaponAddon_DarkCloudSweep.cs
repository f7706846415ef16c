using UnityEngine;

/// <summary>
/// Adds no behaviour of its own beyond its `WeaponAddonCommon_StatusUnsafe` base.
/// </summary>
public class WeaponAddon_DarkCloudSweep : WeaponAddonCommon_StatusUnsafe
{
    //weaver generated
    public override bool Weaved()
    {
        return true;
    }
}
