/// <summary>
/// The FLAMESWORD combo effect: it holds the flame swords at hand, up to maxSwordCount;
/// ReturnAllSwordClientside brings every sword back to hand.
/// </summary>
public class ComboEffect_FlameSword : ComboEffectBase
{
    public int maxSwordCount = 3;

    public int SwordCount { get; private set; }

    public void ReturnAllSwordClientside()
    {
        SwordCount = maxSwordCount;
    }
}
