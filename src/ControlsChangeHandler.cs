/// <summary>
/// Which controls the player uses now (Current): keyboard and mouse, or a gamepad, which moves the
/// picked item's icon with the selected control instead of the pointer.
/// </summary>
public class ControlsChangeHandler
{
    public static ControlsChangeHandler Current { get; } = new ControlsChangeHandler();

    public bool IsUsingKeyboardAndMouse { get; set; } = true;

    public static implicit operator bool(ControlsChangeHandler handler)
    {
        return handler != null;
    }
}
