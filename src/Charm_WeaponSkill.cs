/*
 * Wraps a weapon skill so that equipping the charm grants it. On enable the skill is equipped into
 * the avatar's WeaponSkillController, and the returned handle is kept for unequipping on disable.
 * The controller is cached on connect, so connection must come first. The charm also supplies cost
 * and cooldown with their modifiers, fresh sub-action objects for casts, the skill's weapon type
 * and a single skill icon for the inventory.
 */
using SteamworksHeathenUnofficial.SteamworksNative;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class Charm_WeaponSkill : Charm_Basic
{
    public WeaponSkillEntity skill;

    public int AdditionalCost { get; set; }
    public float AdditionalCoolTime { get; set; }

    public int CurrentCost
    {
        get
        {
            // AdditionalCost is a percentage in integer math: cost 30 with 50 gives 30 + 15 = 45,
            // and cost 5 with 10 gives 5 because 50 / 100 truncates to 0.
            return skill.cost + skill.cost * AdditionalCost / 100;
        }
    }
    public float CurrentCoolDownTime
    {
        get
        {
            // AdditionalCoolTime is added as a flat amount, not as a percentage.
            return skill.cooldownTime + AdditionalCoolTime;
        }
    }

    [Header("Icons")]
    public Sprite bookSprite;
    WeaponSkillController skillController;
    public override WeaponSkillEntity ContainsWeaponSkill
    {
        get
        {
            return skill;
        }
    }

    private EquippedWeaponSkillInstance equipped;
    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        skillController = NetworkAvatar.GetComponent<WeaponSkillController>();
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();
    }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        // The skill name is wrapped in a gray rich-text colour tag built from Color.gray.
        return new Loc.KeywordValue[] {
            new Loc.KeywordValue("LV", level.ToString(), GetPositiveColor(virtualLevelOffset))
            , new Loc.KeywordValue("SKILLNAME", "<color=#" + ColorUtility.ToHtmlStringRGBA(Color.gray) + ">" + skill.Name + "</color>")
        };
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        equipped = skillController.EquipSkill(this, Item);
        Debug.Log(equipped);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // Unequips only when EquipSkill returned a handle.
        if (equipped != null)
            skillController.UnequipSkill(equipped);
    }

    /// <summary>
    /// Each call instantiates a new sub-action under the avatar, levelled to the current level
    /// index, and the caller owns it; returns null while the effect is disabled.
    /// </summary>
    public WeaponSkillSubAction GetSkillSubActionObject()
    {
        if (IsEffectEnabled == false)
        {
            return null;
        }

        WeaponSkillSubAction obj = Instantiate(skill.skillPrefab, NetworkAvatar.transform).GetComponent<WeaponSkillSubAction>();
        obj.SetLevel(CurrentLevelToIdx());
        return obj;
    }

    public EWeaponType GetWeaponType()
    {
        return skill.weaponType;
    }

    public override int GetSubIconCount()
    {
        return 1;
    }

    public override Sprite GetSubIconImage(ItemPosition pos, bool isInstance, int index)
    {
        return ContainsWeaponSkill.icon;
    }

    public override Vector2 GetSubIconImageOffset(int index)
    {
        return new Vector2(0f, 0);
    }
}
