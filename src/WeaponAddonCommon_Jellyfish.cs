/*
 * Refreshes every jellyfish summon charm in the owner's inventory whenever the addon is enabled or
 * disabled. Both hooks call base first, so the charms are refreshed only after the unsafe stat
 * entries have been added or removed.
 */
using UnityEngine;

public class WeaponAddonCommon_Jellyfish : WeaponAddonCommon_StatusUnsafe
{
    protected override void OnEnableAddon()
    {
        base.OnEnableAddon();
        // Does nothing when the owner has no avatar or no inventory.
        if (parent.Networkowner.unitAvatar && parent.Networkowner.unitAvatar.Inventory != null)
        {
            foreach (var pair in parent.Networkowner.unitAvatar.Inventory.charms)
            {
                // Skips empty charm slots, charms that are not Charm_SummonUnit, and summon charms
                // not flagged as jellyfish.
                if (pair.Value)
                {
                    Charm_SummonUnit su = pair.Value as Charm_SummonUnit;
                    if (su != null)
                    {
                        if (su.isJellyfish)
                        {
                            su.UpdateUnitForJellyfish();
                        }
                    }
                }
            }
        }
    }

    protected override void OnDisableAddon()
    {
        base.OnDisableAddon();
        if (parent.Networkowner.unitAvatar && parent.Networkowner.unitAvatar.Inventory != null)
        {
            foreach (var pair in parent.Networkowner.unitAvatar.Inventory.charms)
            {
                if (pair.Value)
                {
                    Charm_SummonUnit su = pair.Value as Charm_SummonUnit;
                    if (su != null)
                    {
                        if (su.isJellyfish)
                        {
                            su.UpdateUnitForJellyfish();
                        }
                    }
                }
            }
        }
    }
}
