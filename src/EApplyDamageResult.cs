/// <summary>
/// What ApplyDamage did with a hit. OK is the name some callers use for Success.
/// </summary>
public enum EApplyDamageResult
{
    Fail,
    Success,
    OK = Success,
}
