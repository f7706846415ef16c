/// <summary>
/// The component that plays a player's spell-cast motion (the weapon controller); the skill
/// controller casts through it.
/// </summary>
public interface ICastAnimation
{
}
