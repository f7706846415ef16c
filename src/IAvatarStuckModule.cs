/// <summary>
/// Marks an avatar component whose running action is stopped when the avatar gets stuck
/// (the weapon controller's swings, casts and guard).
/// </summary>
public interface IAvatarStuckModule
{
}
