/// <summary>
/// What an item is, which decides where it goes in the inventory and how it stacks.
/// </summary>
public enum EItemType
{
    Charm,
    StoneTablet,
    Potion,
    Identifiable
}
