/// <summary>
/// The death kinds a unit's Die takes beside the ordinary hit levels: Special_1, a death of its own
/// (a boss part's true death).
/// </summary>
public static class AvatarDeathType
{
    public const int Special_1 = 100;
}
