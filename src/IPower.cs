/// <summary>
/// Something a lever powers (a door, a dispenser): spawners switch it off while they fight and on
/// again when cleared.
/// </summary>
public interface IPower
{
    void SetPowerByLever(bool power);
}
