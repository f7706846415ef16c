/// <summary>
/// What ApplyDamage did with a hit. OK is the name some callers use for Success; Fail_Absolute is
/// a hit the target never takes in its state (a house not ready for repair).
/// </summary>
public enum EApplyDamageResult
{
    Fail,
    Success,
    OK = Success,
    Fail_Absolute,
}
