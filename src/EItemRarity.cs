/// <summary>
/// Item rarity, from lowest to highest (its index picks rarity art and colours).
/// </summary>
public enum EItemRarity
{
    Common,
    Uncommon,
    Rare,
    Legend,
    Eternal
}
