/// <summary>A weapon skill put in the avatar's weapon-skill controller by a charm, at the charm's item.</summary>
public class EquippedWeaponSkillInstance
{
    public Charm_WeaponSkill charm;
    public NewItemOwnInstance item;

    public override string ToString()
    {
        return $"{charm.skill.Name} (cost {charm.CurrentCost}, cooldown {charm.CurrentCoolDownTime})";
    }
}
