using System;

/// <summary>
/// A cell of a grid inventory (x, y); the potion belt is row 100. Positions add as offsets.
/// </summary>
public struct ItemPosition : IEquatable<ItemPosition>
{
    public sbyte x;
    public sbyte y;

    public ItemPosition(int x, int y)
    {
        this.x = (sbyte)x;
        this.y = (sbyte)y;
    }

    public static ItemPosition operator +(ItemPosition a, ItemPosition b) => new ItemPosition(a.x + b.x, a.y + b.y);

    public bool Equals(ItemPosition other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is ItemPosition other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => $"({x}, {y})";
}
