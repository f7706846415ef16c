/// <summary>
/// The DARKCLOUD combo effect: it gathers dark clouds, which lightning effects add (AddCloud).
/// </summary>
public class ComboEffect_DarkCloud : ComboEffectBase
{
    public int CloudCount { get; private set; }

    public void AddCloud(int count)
    {
        CloudCount += count;
    }
}
