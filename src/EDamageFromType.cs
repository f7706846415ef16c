/// <summary>
/// What a damage comes from: a unit's own attack, a magic, a trap, the victim itself, or none
/// of these (effects, charms).
/// </summary>
public enum EDamageFromType
{
    None,
    DirectAttack,
    Magic,
    Trap,
    Self,
}
