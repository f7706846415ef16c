/// <summary>
/// A soul weapon archer: StartAttack draws the bow, which looses its arrow once drawn for the
/// warning time; StopAttack ends the draw.
/// </summary>
public class Unit_SoulWeapon_Archer : Unit_Shooter
{
}
