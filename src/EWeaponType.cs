/// <summary>
/// The kind of a weapon, which decides its motions and the weapon skills it can take.
/// </summary>
public enum EWeaponType
{
    ShortSword,
    GreatSword,
    Katana,
    QuarterStaff,
    Staff,
    Crossbow,
}
