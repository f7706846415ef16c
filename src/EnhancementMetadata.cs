/// <summary>
/// One enhancement an anvil can offer: the weapon the current one becomes.
/// </summary>
public class EnhancementMetadata
{
    public WeaponEntity enhanced;
}
