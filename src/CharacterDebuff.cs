using Mirror;

/// <summary>
/// A buff that harms its target, put on it by an attacker (UnitAvatar.ApplyDebuff), who is
/// credited with it.
/// </summary>
public abstract class CharacterDebuff : CharacterBuff
{
    [SyncVar] public UnitAvatar Attacker;

    public UnitAvatar NetworkAttacker { get => Attacker; set => Attacker = value; }
    public UnitAvatar NetworkTarget { get => Target; set => Target = value; }

    /// <summary>One more stack, credited to the attacker who put the debuff on.</summary>
    public void AddStack()
    {
        AddStack(Attacker);
    }
}
