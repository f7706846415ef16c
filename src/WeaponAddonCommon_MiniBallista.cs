/// <summary>
/// Adds no members and behaves exactly like WeaponAddonCommon_StatusUnsafe.
/// </summary>
public class WeaponAddonCommon_MiniBallista : WeaponAddonCommon_StatusUnsafe
{
}
