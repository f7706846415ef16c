/*
 * Adds 7 to the owner's DARKCLOUDPARRY stat while enabled and removes it on disable, on top of the
 * base status entries.
 */
using UnityEngine;

public class WeaponAddonCommon_EternalDarkCloud : WeaponAddonCommon_Status
{
    public int lightningCount = 3;
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat("DARKCLOUDPARRY", 7);
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        parent.Networkowner.unitAvatar.AddCustomStat("DARKCLOUDPARRY", -7);
    }

    void FireLightning(int index)
    {
        // Only index 10 acts. It finds the owner's DARKCLOUD combo effect and, if that effect is
        // enabled and is a ComboEffect_DarkCloud, calls UseCloud(false, 3).
        if (index == 10)
        {
            ComboEffectBase cloud = parent.Networkowner.unitAvatar.Inventory.FindComboEffect("DARKCLOUD");
            if (cloud != null && cloud.isEnabled)
            {
                ComboEffect_DarkCloud cd = cloud as ComboEffect_DarkCloud;
                if (cd != null)
                {
                    cd.UseCloud(false, 3);
                }
            }
        }
    }
}
