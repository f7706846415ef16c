/// <summary>
/// Why a damage failed to land, None while it has not.
/// </summary>
public enum EDamageFailType
{
    None,
    Deny,
    Block,
}
