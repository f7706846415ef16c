/// <summary>
/// The preset of a font (LocalizationManager.fontMaterialPresets, by the font's name): the point
/// size its glyphs are drawn for.
/// </summary>
public class FontMaterials
{
    public float defaultFontPointSize = 10f;
}
