/// <summary>
/// A magic slot of the avatar with the magic charm equipped in it.
/// </summary>
public class EquippedMagicInstance
{
    public Charm_Magic MagicCharm;
}
