/// <summary>
/// A weapon attack whose projectile is a bullet.
/// </summary>
public class NewWeaponFireData_Bullet : NewWeaponFireData
{
}
