/// <summary>
/// Something a lever powers on or off: spawners and the lights at a door (a paid gate switches on
/// the ones at its door, a battle switches those at its close-door points off and back on).
/// </summary>
public interface IPower
{
    void SetPowerByLever(bool value);
}
