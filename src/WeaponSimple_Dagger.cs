/// <summary>
/// The dagger: the forms of its attacks, fury and parry that its add-ons switch on.
/// </summary>
public class WeaponSimple_Dagger : WeaponSimple
{
    public bool basicAttackFinal;
    public bool critFury;
    public bool doubleFury;
    public bool easyParry;
    public bool enhancedDashAttack;
    public bool evadeFury;
    public bool freeParry;
    public bool healParry;
    public bool passFury;
    public int passFuryDamageBonus;
    public bool wideParry;
}
