using System;

/// <summary>
/// What a damage statistic is counted under: the id of the attack (or follower) and its element.
/// </summary>
public readonly struct DamageKey : IEquatable<DamageKey>
{
    public readonly string id;
    public readonly EDamageElementalType elementalType;

    public DamageKey(string id, EDamageElementalType elementalType)
    {
        this.id = id;
        this.elementalType = elementalType;
    }

    public bool Equals(DamageKey other) => id == other.id && elementalType == other.elementalType;
    public override bool Equals(object obj) => obj is DamageKey other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(id, elementalType);
}
