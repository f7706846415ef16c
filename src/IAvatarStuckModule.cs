/// <summary>
/// An avatar component whose running action is stopped when the avatar gets stuck
/// (the weapon controller's swings, casts and guard): the unit's CancelCurrentAction calls its
/// CancelAction on every client.
/// </summary>
public interface IAvatarStuckModule
{
    void CancelAction();
}
