/// <summary>
/// Frostbite: the ice debuff (ID FROSTBITE) that the ice weapons and charms put on a unit; it
/// stacks up to maxStackCount, which the frost charms read and raise.
/// </summary>
public class CharacterDebuff_Frostbite : CharacterDebuff
{
    public int maxStackCount = 5;

    public override string ID => "FROSTBITE";
    public override int MaxStackCount => maxStackCount;
}
