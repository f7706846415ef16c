/// <summary>
/// The size category of a pixel-perfect text (UI_PixelPerfectFontSizing); Normal keeps the base size.
/// </summary>
public enum EPixelPerfectFontSize
{
    Normal,
    Small,
    Large,
    ExtraLarge,
    SuperExtraLarge,
    ExtraSmall
}
