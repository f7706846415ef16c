/// <summary>
/// The school a magic belongs to; ActiveSkillDatabase keys the casting circles by it.
/// </summary>
public enum EMagicClass
{
    Fire,
    Water,
    Air,
    Curse
}
