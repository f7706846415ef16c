/// <summary>
/// When a spawn phase counts as cleared: every unit dead, or only a few left.
/// </summary>
public enum SpawnPhaseClearType
{
    CLEAR,
    FEWREMAINING,
}
