/// <summary>
/// Whether an item can go into a grid inventory: into a new slot (Success) or onto a stack of the
/// same item (Success_Stack), or why not.
/// </summary>
public enum ItemAdditionCheckResult
{
    Success,
    Success_Stack,
    Full,
    LimitQuantity,
    HasSameUnique,
    TypeMatchFail,
    ItemNotFound,
    PermissionDenied,
    UnknownError
}
