/// <summary>
/// How a damage is dealt.
/// </summary>
public enum EDamageType
{
    Normal,
    Slice,
    Projectile,
    Fall,
    ElementalEffectDamage,
}
