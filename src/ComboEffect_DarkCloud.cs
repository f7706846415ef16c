/// <summary>
/// The DARKCLOUD combo effect: it gathers dark clouds, which lightning effects add (AddCloud)
/// and use up (UseCloud).
/// </summary>
public class ComboEffect_DarkCloud : ComboEffectBase
{
    public int CloudCount { get; private set; }

    public void AddCloud(int count)
    {
        CloudCount += count;
    }

    /// <summary>Uses up to count clouds (a companion's or the owner's).</summary>
    public void UseCloud(bool byCompanion, int count = 1)
    {
        CloudCount = System.Math.Max(0, CloudCount - count);
    }
}
