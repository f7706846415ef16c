/*
 * Holds a localized name and description for a weapon's unique effect. Both fall back to the keys
 * shown here until they are assigned.
 */
using UnityEngine;

public class WeaponUniqueEffectInformation
{
    public LocalizedString name = new LocalizedString("WeaponUniqueEffect_???_Name");
    public LocalizedString description = new LocalizedString("WeaponUniqueEffect_???_Description");
}
