/// <summary>
/// What kind of enemy a unit is: a training dummy, a normal unit, a mini-boss or a boss.
/// </summary>
public enum EMonsterType
{
    Normal,
    Dummy,
    Miniboss,
    Boss,
}
