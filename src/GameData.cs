/// <summary>
/// The game's fixed values: the stagger levels a hit may carry (how hard it staggers its target).
/// </summary>
public static class GameData
{
    public static class StaggerLevel
    {
        public const int Medium = 2;
    }
}
