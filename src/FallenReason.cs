/// <summary>
/// Why a player fell: Giveup when the host gives the run up from the pause menu.
/// </summary>
public enum FallenReason
{
    Giveup
}
