/// <summary>
/// The ids of the skills a damage instance names as its source.
/// </summary>
public static class SkillName
{
    public const string BasicAttack = "BasicAttack";
}
