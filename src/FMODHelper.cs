/// <summary>
/// The FMOD helpers a unit file imports statically; it calls none of them.
/// </summary>
public static class FMODHelper
{
}
