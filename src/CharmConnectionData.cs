using UnityEngine;

/// <summary>
/// A hint that a charm shows on the inventory grid: the cell a partner charm must fill, with the
/// icon drawn there.
/// </summary>
public class CharmConnectionData
{
    public Sprite icon;
    public Vector2Int position;

    public CharmConnectionData(Sprite icon, Vector2Int position)
    {
        this.icon = icon;
        this.position = position;
    }
}
