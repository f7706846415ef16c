/// <summary>
/// The screen's resolution class, which pixel-perfect texts scale by; a plain start runs at full HD.
/// </summary>
public static class DisplayManager
{
    public enum ResolutionType
    {
        HD,
        FHD,
        QHD
    }

    public static ResolutionType CurrentResolutionType { get; set; } = ResolutionType.FHD;
}
