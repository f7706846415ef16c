/// <summary>
/// How a unit picks whom to attack: Rational attacks only hostile factions, Aggressive also the neutral ones.
/// </summary>
public enum EPersonality
{
    Rational,
    Aggressive,
}
