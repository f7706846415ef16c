/// <summary>
/// The clock a screen flash fades on: game time (SCALED, stops while paused) or real time.
/// </summary>
public enum EFlashScreenTImeType
{
    SCALED,
    UNSCALED
}
