/// <summary>
/// Something a lever powers: a spawner or device that a lever, or a spawner's power points,
/// switch on or off.
/// </summary>
public interface IPower
{
    void SetPowerByLever(bool value);
}
