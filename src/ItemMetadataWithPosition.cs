using System;

/// <summary>
/// An item as plain data with the grid cell it goes to.
/// </summary>
[Serializable]
public struct ItemMetadataWithPosition
{
    public ItemMetadata metadata;
    public ItemPosition pos;
}
