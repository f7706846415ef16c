using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>A01-A06: the anvil's add-on forms of Weapons.xml in the player's hands, on the lobby's training dummy.</summary>
public class WeaponAddonTests : EngineTest
{
    readonly PlayerAvatar avatar;
    readonly WeaponControllerSimple controller;
    readonly PlayerInputController input;
    readonly UnitAvatar dummy;

    public WeaponAddonTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        controller = avatar.GetComponent<WeaponControllerSimple>();
        input = PlayerInputController.Instance;
        dummy = UnitAvatar.AllUnits.First(unit => unit.monsterType == EMonsterType.Dummy);
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.2f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
    }

    void Equip(int weaponId)
    {
        controller.EquipWeapon(false, weaponId);
        EngineLoop.RunFrames(10, Frame);
    }

    void Press(InputAction action, int framesAfter)
    {
        action.Set(1f);
        EngineLoop.RunFrames(1, Frame);
        action.Set(0f);
        EngineLoop.RunFrames(framesAfter, Frame);
    }

    [Fact]
    public void StatAddOnsHoldWhileTheirWeaponIsHeldAndGoWithIt()
    {
        Equip(27);
        WeaponSimple_Crossbow crossbow = (WeaponSimple_Crossbow)controller.currentWeapon;
        Assert.Equal(0.5f, crossbow.attackSpeedAmplify);
        Assert.Equal(4, avatar.GetCustomStatUnsafe("CROSSBOWAMMO"));
        Assert.Equal(10, crossbow.currentMagazineCapacity);

        Equip(3);
        Assert.Equal(0f, controller.currentWeapon.attackSpeedAmplify);
        Assert.Equal(0, avatar.GetCustomStatUnsafe("CROSSBOWAMMO"));

        Equip(26);
        Assert.Equal(20, avatar.GetCustomStat(ECustomStat.AttackSpeed));
        Equip(6);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.AttackSpeed));
    }

    [Fact]
    public void SwitchAddOnsChangeTheirWeaponsFormAndDamage()
    {
        Equip(22);
        WeaponSimple_SwordAndShield sword = (WeaponSimple_SwordAndShield)controller.currentWeapon;
        Assert.False(sword.isSweepAvailable);
        Press(input.attackAction, 40);
        Assert.Equal(184f, dummy.hp);

        Equip(24);
        Assert.True(((WeaponSimple_GreatSword)controller.currentWeapon).quickSweep);
        Assert.Equal(30, avatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus));
        Equip(4);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus));
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus));
    }

    [Fact]
    public void OnHitAddOnsAddTheirElementalHitAndDebuff()
    {
        Equip(24);
        Press(input.attackAction, 60);
        Assert.Equal(180f, dummy.hp);

        Equip(22);
        Press(input.attackAction, 40);
        Assert.Contains(dummy.Debuffs, d => d is CharacterDebuff_Burn);
    }

    [Fact]
    public void BoneBloodKeepsTheBladeTransformedAndTradesHpForDamage()
    {
        Equip(23);
        WeaponSimple_GreatSword sword = (WeaponSimple_GreatSword)controller.currentWeapon;
        Assert.True(sword.isTransformed);
        float lowestHp = avatar.hp;
        avatar.OnHpChangedServerside += hp => lowestHp = Mathf.Min(lowestHp, hp);
        Press(input.attackAction, 60);
        Assert.Equal(90f, lowestHp);
        Assert.Equal(173f, dummy.hp);
        Assert.Equal(5, avatar.GetCustomStat(ECustomStat.AttackSpeed));

        EngineLoop.RunFrames(80, Frame);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.AttackSpeed));
        Equip(4);
        Assert.False(((WeaponSimple_GreatSword)controller.currentWeapon).isTransformed);
    }

    [Fact]
    public void GuardAddOnsReflectGuardedHitsAndParriesRefundMp()
    {
        Equip(21);
        Assert.Equal(50, avatar.GetCustomStat(ECustomStat.GuardResist));
        input.subAttackAction.Set(1f);
        EngineLoop.RunFrames(5, Frame);
        DamageInstance hit = DamageInstance.GetDamage(dummy, "Test", (Vector2)avatar.transform.position + Vector2.right, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, -Vector2.right);
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(hit));
        Assert.Equal(170f, dummy.hp);
        input.subAttackAction.Set(0f);

        Equip(26);
        avatar.UseMp(20);
        Press(input.subAttackAction, 1);
        avatar.ApplyDamage(DamageInstance.GetDamage(dummy, "Test", (Vector2)avatar.transform.position + Vector2.right, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, -Vector2.right));
        Assert.Equal(10 + 10, avatar.MP);
    }

    [Fact]
    public void KatanaGhostFollowsTheKatanaAndNastrondDropsIceOnTheNearestEnemy()
    {
        Equip(25);
        KatanaGhost ghost = GameObject.Find("KatanaGhost(Clone)").GetComponent<KatanaGhost>();
        Assert.True(ghost.CanDashAttack);

        EngineLoop.RunFrames(200, Frame);
        controller.BeginSpecialAttackAnimation(9999);
        controller.BeginAttackAnimation(0);
        EngineLoop.RunFrames(30, Frame);
        Assert.Equal(170f, dummy.hp);

        Equip(5);
        Assert.Null(GameObject.Find("KatanaGhost(Clone)"));
    }
}
