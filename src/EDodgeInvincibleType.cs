/// <summary>
/// Why a unit is briefly untouchable: a parry or a counter.
/// </summary>
public enum EDodgeInvincibleType
{
    Parry,
    Counter,
}
