/// <summary>
/// Where a lore entry shows: in a speech bubble (Dialog) or as an image in the lore panel.
/// </summary>
public enum ELoreDisplayType
{
    Dialog,
    ImagePrefab,
}
