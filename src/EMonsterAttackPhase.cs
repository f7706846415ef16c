/// <summary>
/// Step of a monster's attack: none, getting ready, firing, then the end of the attack.
/// </summary>
public enum EMonsterAttackPhase
{
    None,
    Ready,
    Fire,
    EndOfAttack,
}
