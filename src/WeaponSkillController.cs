using System.Collections.Generic;
using Mirror;

/// <summary>
/// The avatar's weapon skills: those its charms grant, put in while the charm's effect is on and
/// taken out with it.
/// </summary>
public class WeaponSkillController : NetworkBehaviour
{
    public readonly List<EquippedWeaponSkillInstance> equippedSkills = new List<EquippedWeaponSkillInstance>();

    public EquippedWeaponSkillInstance EquipSkill(Charm_WeaponSkill charm, NewItemOwnInstance item)
    {
        EquippedWeaponSkillInstance equipped = new EquippedWeaponSkillInstance { charm = charm, item = item };
        equippedSkills.Add(equipped);
        return equipped;
    }

    public void UnequipSkill(EquippedWeaponSkillInstance equipped)
    {
        equippedSkills.Remove(equipped);
    }
}
