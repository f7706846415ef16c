using UnityEngine;

/// <summary>
/// The FLAMESWORD combo effect: it holds the flame swords at hand, up to maxSwordCount;
/// ReturnAllSwordClientside brings every sword back to hand, AddSword some of them; the swords
/// come back only while the combo is on.
/// </summary>
public class ComboEffect_FlameSword : ComboEffectBase
{
    public int maxSwordCount = 3;

    public int SwordCount { get; private set; }

    public bool isFlameSwordEnabled => isEnabled;

    public bool IsMax() => SwordCount >= maxSwordCount;

    public void AddSword(int count)
    {
        SwordCount = Mathf.Min(SwordCount + count, maxSwordCount);
    }

    public void ReturnAllSwordClientside()
    {
        SwordCount = maxSwordCount;
    }
}
