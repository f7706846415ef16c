/// <summary>
/// A boss unit with a harder pattern set: the boss spawners switch it on when the boss is
/// spawned in a hard pattern mode.
/// </summary>
public interface IHardPatternUnit
{
    bool HardPatternActivated { get; set; }
}
