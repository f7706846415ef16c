/// <summary>
/// The state of a magic being channelled: still channelling, finished (fires), or cancelled.
/// </summary>
public enum EChannelingType
{
    Cancel,
    Channeling,
    Success,
}
