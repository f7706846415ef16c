using Mirror;

/// <summary>
/// A merchant's safe: the stock that players trade with, or steal from once the merchant is
/// dead. GameDataLoader calls Initialize and Destroy around the game's run; no state shared by
/// all safes exists yet for them to set up.
/// </summary>
public class Safe : NetworkBehaviour
{
    public static void Initialize()
    {
    }

    public static void Destroy()
    {
    }
}
