/// <summary>
/// The reward event of a floor (its world-map node). Unknown is a node whose event is drawn when
/// the stage is generated; a floor left Unknown gives no reward.
/// </summary>
public enum EFloorMainEventType
{
    Unknown,
    Money,
    EXP,
    HP,
    MaxHP,
    Charm,
    Enchant,
    StoneTablet,
    Dice,
    Sapphire,
    Miracle,
    Anvil,
    InventoryStorage
}
