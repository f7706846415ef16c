/// <summary>
/// Fire data whose shots spread over an arc of spreadAngle degrees.
/// </summary>
public class NewWeaponFireData_BulletSpread : NewWeaponFireData
{
    public float spreadAngle = 60f;
}
