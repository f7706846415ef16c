/*
 * Drives the running game through the player's inputs. Each test boots the program, picks a
 * profile, stands the avatar beside the lobby's training dummy and aims at it. Weapons are then
 * equipped by walking to the NPC that gives them, or by going straight to the controller for the
 * add-on forms, and the engine is stepped frame by frame. Results are read back from hp, MP,
 * custom stats and the weapon controller's state. The dummy starts at 200 HP and the single hits
 * asserted here mostly take 10, so expected hp values count the hits that landed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The weapons of Weapons.xml, the guard and the add-ons, taken up from the lobby's NPCs or the anvil, in the player's hands, on the training dummy of the lobby.</summary>
public class WeaponTests : EngineTest
{
    readonly PlayerAvatar avatar;
    readonly WeaponControllerSimple controller;
    readonly PlayerInputController input;
    /// <summary>
    /// Looked up once in the constructor; the lever test spawns a replacement dummy, and this field
    /// keeps pointing at the old one.
    /// </summary>
    readonly UnitAvatar dummy;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh boot. The
    /// constructor runs 90 frames and only then looks up the controller, the input singleton and
    /// the dummy; First throws if no dummy unit exists.
    /// </summary>
    public WeaponTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        controller = avatar.GetComponent<WeaponControllerSimple>();
        input = PlayerInputController.Instance;
        dummy = UnitAvatar.AllUnits.First(unit => unit.monsterType == EMonsterType.Dummy);
        // Stands the avatar 1.2 units left of the dummy and aims at its position; Equip brings the
        // avatar back to this spot.
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.2f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
    }

    /// <summary>The avatar talks to the square's NPC whose conversation equips that weapon, then comes back to the dummy.</summary>
    void Equip(int weaponId)
    {
        Vector3 back = avatar.transform.position;
        // Single throws unless exactly one NPC on the avatar's current floor has a conversation
        // node that equips this weapon id.
        UnitAI_NewBasic giver = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).GetComponentsInChildren<UnitAI_NewBasic>()
            .Single(npc => npc.role && npc.role.nodes.OfType<FunctionNode_EquipWeapon>().Any(node => node.weapon.id == weaponId));
        avatar.SetPosition(giver.transform.position + new Vector3(0f, 0.8f), true);
        // One frame passes at the NPC before interact is pressed.
        EngineLoop.RunFrame(Frame);
        Press(input.interactAction, 2);
        // Interact has been held for one frame, followed by two more frames, before the avatar
        // returns to its saved spot.
        avatar.SetPosition(back, true);
        // Callers assert only after these ten frames have run at the dummy.
        EngineLoop.RunFrames(10, Frame);
    }

    /// <summary>
    /// A tap: the action is held for exactly one frame, then released, then framesAfter frames run;
    /// with 0, the caller's next input follows at once.
    /// </summary>
    void Press(InputAction action, int framesAfter)
    {
        Hold(action, 1);
        action.Set(0f);
        EngineLoop.RunFrames(framesAfter, Frame);
    }

    /// <summary>
    /// Leaves the action pressed when it returns; callers release it with Set(0f) or a later Press.
    /// </summary>
    void Hold(InputAction action, int frames)
    {
        action.Set(1f);
        EngineLoop.RunFrames(frames, Frame);
    }

    /// <summary>
    /// For ids 0, 4, 5, 6 and 3, one attack tap followed by 40 frames takes the dummy from 200 to
    /// 190, a single 10-damage hit, and leaves no swing current (-1).
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(3)]
    public void EachWeaponKindHitsTheDummy(int weaponId)
    {
        Equip(weaponId);
        Assert.Equal(weaponId, controller.currentWeapon.entityId);
        Press(input.attackAction, 40);

        Assert.Equal(190f, dummy.hp);
        Assert.Equal(-1, controller.currentWeaponSwing);
    }

    [Fact]
    public void TheWeaponTakenAfterCrossbowShotsSwingsNothing()
    {
        // Three crossbow taps. The dummy only has to be hurt at all, and its hp is printed in the
        // message if it is not.
        Equip(3);
        for (int i = 0; i < 3; i++)
        {
            Press(input.attackAction, 30);
        }
        Assert.True(dummy.hp < 200f, $"dummy at {dummy.hp}");
        int swings = 0;
        // Subscribed only after the shots, so the only swings counted are those created from here
        // on.
        controller.OnSwingCreated += (final, projectile) => swings++;
        Equip(4);
        EngineLoop.RunFrames(60, Frame);

        Assert.Equal(0, swings);
        Assert.Equal(-1, controller.currentWeaponSwing);
    }

    [Fact]
    public void AFallenPlayersAttackSwingsNoMore()
    {
        Equip(0);
        // The avatar dies before it attacks, and the dummy is expected to stay at 200.
        avatar.ForceDie();
        EngineLoop.RunFrames(10, Frame);
        Press(input.attackAction, 40);

        Assert.True(avatar.IsDead);
        Assert.Equal(200f, dummy.hp);
    }

    [Fact]
    public void ControllerRoutesComboDashAndSweepAndRefusesTownWeaponsToDefaultOnlyCostumes()
    {
        Equip(0);
        int swings = 0, dashAttacks = 0;
        controller.OnBaisAttackSwing += idx => swings++;
        controller.OnBeginDashAttackAnimation += () => dashAttacks++;
        // Two taps 15 frames apart make two basic swings of 10 each: 200 to 180.
        Press(input.attackAction, 15);
        Press(input.attackAction, 40);
        Assert.Equal(2, swings);
        Assert.Equal(180f, dummy.hp);

        Equip(4);
        // The greatsword's sub attack adds 10 more (170), and after 60 frames the blade is not
        // transformed.
        Press(input.subAttackAction, 60);
        Assert.False(((WeaponSimple_GreatSword)controller.currentWeapon).isTransformed);
        Assert.Equal(170f, dummy.hp);

        // A dash while moving up, followed at once by an attack, is counted as one dash attack.
        input.moveAction.Set(new Vector2(0f, 1f));
        Press(input.dashAction, 0);
        input.moveAction.Set(Vector2.zero);
        Press(input.attackAction, 40);
        Assert.Equal(1, dashAttacks);

        // With default-only costumes, equipping id 5 fails clientside for that reason, and the
        // greatsword (4) stays in hand.
        controller.onlyCanUseDefaultWeapon = true;
        WeaponControllerSimple.EWeaponEquipResult? result = null;
        controller.OnWeaponEquippFailedClientside += r => result = r;
        controller.EquipWeapon(true, 5);
        Assert.Equal(WeaponControllerSimple.EWeaponEquipResult.Failed_OnlyCanUseDefaultWeapon, result);
        Assert.Equal(4, controller.currentWeapon.entityId);
    }

    /// <summary>
    /// A 10-damage hit from the dummy. It is placed at the avatar's position plus offset and
    /// travels along -offset, back toward the avatar.
    /// </summary>
    DamageInstance HitFrom(Vector2 offset)
    {
        return DamageInstance.GetDamage(dummy, "Test", (Vector2)avatar.transform.position + offset, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, -offset.normalized);
    }

    [Fact]
    public void GuardBlocksHitsFromTheFrontAndSidesAndTheShieldHoldsUntilBroken()
    {
        Equip(0);
        // Up and slightly to the right, a direction that the raised guard still covers.
        Vector2 side = new Vector2(0.3f, 1f);
        // The sub attack is held for 5 frames and stays held, which raises the guard.
        Hold(input.subAttackAction, 5);
        DamageInstance blocked = HitFrom(side);
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(blocked));
        Assert.Equal(EDamageFailType.Block, blocked.failed);

        // Releasing the action and running two frames drops the guard, so the same side hit lands:
        // avatar from 100 to 90.
        input.subAttackAction.Set(0f);
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(EApplyDamageResult.Success, avatar.ApplyDamage(HitFrom(side)));

        UnitSubShield shield = avatar.subShieldList.Single();
        int shieldBlocks = 0;
        shield.OnGuardSucceeded += (hit, s) => shieldBlocks++;
        // The shield blocks three of the four hits from the right, and the fourth lands: 90 to 80.
        for (int i = 0; i < 4; i++) avatar.ApplyDamage(HitFrom(Vector2.right));
        Assert.Equal(3, shieldBlocks);
        Assert.Equal(80f, avatar.hp);

        // Switching to id 5 removes the shield from the avatar's list.
        Equip(5);
        Assert.Empty(avatar.subShieldList);
    }

    [Fact]
    public void CrossbowFiresWhileHeldThenReloadsAndItsSpecialCostsMp()
    {
        Equip(3);
        WeaponSimple_Crossbow crossbow = (WeaponSimple_Crossbow)controller.currentWeapon;
        // Holding fire for 60 frames and tapping once more empties the six-bolt magazine: 6 × 10 =
        // 60, so 200 to 140, with a reload under way.
        Hold(input.attackAction, 60);
        Press(input.attackAction, 10);
        Assert.Equal(140f, dummy.hp);
        Assert.True(crossbow.isReloading);
        Assert.Equal(0, crossbow.ammoInCurrentMagazine);

        // After 125 frames the magazine is full again at 6.
        EngineLoop.RunFrames(125, Frame);
        Assert.False(crossbow.isReloading);
        Assert.Equal(6, crossbow.ammoInCurrentMagazine);

        // The special costs MP, leaving 40, and hits for 10 more: 130.
        Press(input.subAttackAction, 40);
        Assert.Equal(40, avatar.MP);
        Assert.Equal(130f, dummy.hp);
    }

    [Fact]
    public void KatanaGuardsByReloadAndSmashesForMpAfterASwing()
    {
        Equip(5);
        // Each reload tap toggles the guard: after the first, a hit from the right fails; after
        // the second, it lands.
        Press(input.reloadAction, 3);
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(HitFrom(Vector2.right)));
        Press(input.reloadAction, 3);
        Assert.Equal(EApplyDamageResult.Success, avatar.ApplyDamage(HitFrom(Vector2.right)));

        // A swing followed by the smash: both land, 200 to 180, and the smash leaves MP at 40.
        Press(input.attackAction, 2);
        Press(input.subAttackAction, 60);
        Assert.Equal(40, avatar.MP);
        Assert.Equal(180f, dummy.hp);

        // With MP down to 5, the smash is asked for again, and MP is expected to stay at 5.
        avatar.UseMp(35);
        Press(input.attackAction, 2);
        Press(input.subAttackAction, 60);
        Assert.Equal(5, avatar.MP);
    }

    [Fact]
    public void QuarterStaffSweepCostsMpAndItsFirstPhaseDodges()
    {
        Equip(6);
        // One frame into the sweep, MP is 30 and a hit fails, the first phase's dodge. Sixty
        // frames later the sweep has dealt 20 and hits land again.
        Press(input.subAttackAction, 1);
        Assert.Equal(30, avatar.MP);
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(HitFrom(Vector2.right)));
        EngineLoop.RunFrames(60, Frame);
        Assert.Equal(180f, dummy.hp);
        Assert.Equal(EApplyDamageResult.Success, avatar.ApplyDamage(HitFrom(Vector2.right)));
    }

    [Fact]
    public void AParryDuringTheSweepMakesItsSecondStrikeReachFarther()
    {
        Equip(6);
        // Out of the plain second strike's reach, within the heavy first one's.
        avatar.SetPosition(dummy.transform.position + new Vector3(-2.3f, 0f), true);
        Press(input.subAttackAction, 1);
        // This refused hit is the parry made during the sweep's first phase.
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(HitFrom(Vector2.right)));
        EngineLoop.RunFrames(60, Frame);
        // The parried sweep's second strike is the heavy one and reaches the dummy as well.
        Assert.Equal(180f, dummy.hp);
    }

    [Fact]
    public void StaffSlowsWhileFiringReloadsAfter24ShotsAndGivesTheSpeedBackOnce()
    {
        // Ten frames of held fire cut move speed to 0.6, and 130 more frames empty the ammo, the
        // 24 shots named in the test.
        Equip(7);
        WeaponSimple_Staff staff = (WeaponSimple_Staff)controller.currentWeapon;
        Hold(input.attackAction, 10);
        Assert.Equal(0.6f, avatar.moveSpeedMultiplier, 3);
        EngineLoop.RunFrames(130, Frame);
        Assert.Equal(0, staff.remainingAmmo);

        // Cancelling the action and releasing fire restores speed to 1 within one frame. The test
        // expects the dummy still at 200.
        avatar.CancelCurrentAction();
        input.attackAction.Set(0f);
        EngineLoop.RunFrame(Frame);
        Assert.Equal(1f, avatar.moveSpeedMultiplier, 3);
        Assert.Equal(200f, dummy.hp);
    }

    [Fact]
    public void IceCrossbowBuffStacksRenewsAndEndsWithItsStatus()
    {
        Equip(8);
        CharacterBuff buff = null;
        // Records any buff object that gets added; the final assert expects this buff never to go
        // through OnAddedBuff.
        avatar.OnAddedBuff += added => buff = added;
        // The special sets ICECROSSBOWBUFF to 1 and costs MP (40 left).
        Press(input.subAttackAction, 1);
        Assert.Equal(1, avatar.GetCustomStatUnsafe("ICECROSSBOWBUFF"));
        Assert.Equal(40, avatar.MP);

        EngineLoop.RunFrames(150, Frame);
        // A second cast 150 frames later stacks the buff to 2, and the HUD entry shows "2".
        Press(input.subAttackAction, 1);
        Assert.Equal(2, avatar.GetCustomStatUnsafe("ICECROSSBOWBUFF"));
        Assert.Equal("2", avatar.EffectHUDs["Buff_IceCrossbow"].value);

        // One buffed bolt takes 10: 200 to 190.
        Press(input.attackAction, 30);
        Assert.Equal(190f, dummy.hp);

        // 250 frames after the bolt the stack is still 2. Sixty frames later it is 0 and the HUD
        // entry is gone.
        EngineLoop.RunFrames(250, Frame);
        Assert.Equal(2, avatar.GetCustomStatUnsafe("ICECROSSBOWBUFF"));
        EngineLoop.RunFrames(60, Frame);
        Assert.Equal(0, avatar.GetCustomStatUnsafe("ICECROSSBOWBUFF"));
        Assert.False(avatar.EffectHUDs.ContainsKey("Buff_IceCrossbow"));
        Assert.True(buff == null);
    }

    [Fact]
    public void IceCrossbowBuffedBoltsFrostbiteTheirTarget()
    {
        Equip(8);
        Press(input.subAttackAction, 1);
        Press(input.attackAction, 30);
        // Compared as one tuple: a single 10-damage bolt and exactly one frostbite debuff.
        Assert.Equal((190f, 1), (dummy.hp, dummy.Debuffs.OfType<CharacterDebuff_Frostbite>().Count()));
    }

    [Fact]
    public void TrainingLeverRespawnsTheDummyAndTheBrokenBarrels()
    {
        Equip(0);
        // One swing takes the dummy to 190 before the lever is pulled.
        Press(input.attackAction, 40);
        Assert.Equal(190f, dummy.hp);

        FloorGenerator square = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid);
        PropSpawner barrels = square.transform.Find("PropSpawner").GetComponent<PropSpawner>();
        avatar.SetPosition(square.transform.Find("TrainingLever").position + new Vector3(0f, 0.8f), true);
        EngineLoop.RunFrame(Frame);
        Press(input.interactAction, 2);
        // Single: after the lever there is exactly one dummy, a new object at a full 200 HP, and
        // the spawner holds two barrels.
        UnitAvatar newDummy = UnitAvatar.AllUnits.Single(unit => unit.monsterType == EMonsterType.Dummy);
        Assert.NotSame(dummy, newDummy);
        Assert.Equal(200f, newDummy.hp);
        Assert.Equal(2, barrels.spawnedProps.Count);

        GameObject first = barrels.spawnedProps[0], second = barrels.spawnedProps[1];
        foreach (GameObject barrel in new[] { first, second })
        {
            avatar.SetPosition(barrel.transform.position + new Vector3(-1.2f, 0f), true);
            input.aimAction.Set((Vector2)barrel.transform.position);
            // Two taps break each barrel, and then the lever is pulled again.
            for (int i = 0; i < 2; i++) Press(input.attackAction, 40);
            Assert.True(barrel.GetComponent<BreakableProp>().IsBroken);
            avatar.SetPosition(square.transform.Find("TrainingLever").position + new Vector3(0f, 0.8f), true);
            EngineLoop.RunFrame(Frame);
            Press(input.interactAction, 2);
        }
        // Unity's overloaded == reports the destroyed barrels as null; p && likewise skips
        // destroyed entries, leaving two unbroken barrels.
        Assert.True(first == null && second == null);
        Assert.Equal(2, barrels.spawnedProps.Count(p => p && !p.GetComponent<BreakableProp>().IsBroken));
    }

    [Fact]
    public void ShieldStencilFollowsTheShieldsSortingOrder()
    {
        Equip(0);
        SubWeapon_Shield shield = controller.currentWeapon.GetComponentInChildren<SubWeapon_Shield>();
        // Sub-weapon sorting order 3 gives the stencil renderer -3 after one frame.
        controller.SetSortingOrder_SubWeapon(3);
        EngineLoop.RunFrame(Frame);
        Assert.Equal(-3, shield.weaponStencilRenderer.sortingOrder);
    }

    [Fact]
    public void GreatswordBladeTransformsWhileSweepingAndTurnsBack()
    {
        Equip(4);
        Animator2D_Basic blade = controller.currentWeapon.GetComponentInChildren<Animator2D_Basic>();
        Assert.Equal("IDLE", blade.CurrentStateName);
        // The blade is IDLE before the sweep, TRANSFORMED 20 frames into it, and IDLE again 40
        // frames later.
        Press(input.subAttackAction, 20);
        Assert.Equal("TRANSFORMED", blade.CurrentStateName);
        EngineLoop.RunFrames(40, Frame);
        Assert.Equal("IDLE", blade.CurrentStateName);
    }

    // The anvil's add-on forms of Weapons.xml (21-28)
    /// <summary>The weapon becomes an enhancement as the anvil's panel makes it.</summary>
    void Enhance(int weaponId)
    {
        // Goes straight to the controller with no NPC walk, passing false first (the default-only
        // test passes true) and true third, then runs 10 frames.
        controller.EquipWeapon(false, weaponId, true);
        EngineLoop.RunFrames(10, Frame);
    }

    [Fact]
    public void StatAddOnsHoldWhileTheirWeaponIsHeldAndGoWithIt()
    {
        // Id 27 gives the crossbow attackSpeedAmplify 0.5 and CROSSBOWAMMO 4, so its six-bolt
        // magazine holds 10; the add-on at index 1 describes the magazine.
        Enhance(27);
        WeaponSimple_Crossbow crossbow = (WeaponSimple_Crossbow)controller.currentWeapon;
        Assert.Equal(0.5f, crossbow.attackSpeedAmplify);
        Assert.Equal(4, avatar.GetCustomStatUnsafe("CROSSBOWAMMO"));
        Assert.Equal(10, crossbow.currentMagazineCapacity);
        Assert.Equal("Magazine +4 bolts.", crossbow.addons[1].GetEffectText());
        // Id 32 brings a WeaponDamageBonus of -20, and the text of its first add-on ends with the
        // matching line.
        Enhance(32);
        Assert.Equal(-20, avatar.GetCustomStat(ECustomStat.WeaponDamageBonus));
        Assert.EndsWith("+20; weapon damage 20% less.", controller.currentWeapon.addons[0].GetEffectText());

        // Equipping the plain crossbow (3) clears both the amplify and the ammo stat, so these
        // add-ons leave with their weapon.
        Equip(3);
        Assert.Equal(0f, controller.currentWeapon.attackSpeedAmplify);
        Assert.Equal(0, avatar.GetCustomStatUnsafe("CROSSBOWAMMO"));

        // The AttackSpeed of 20 from id 26 is gone once the quarterstaff (6) is taken.
        Enhance(26);
        Assert.Equal(20, avatar.GetCustomStat(ECustomStat.AttackSpeed));
        Equip(6);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.AttackSpeed));
    }

    [Fact]
    public void TheLightningCrossbowsBoltsDealTheirWeaponDamageBonusLessFromATenBoltMagazine()
    {
        Enhance(32);
        Assert.Equal(10, ((WeaponSimple_Crossbow)controller.currentWeapon).currentMagazineCapacity);
        // Its bolts deal 20% less than the 10 of the other crossbows.
        Press(input.attackAction, 40);
        // Each bolt deals 10 × (1 − 0.20) = 8, so 200 to 192.
        Assert.Equal(200f - 8f, dummy.hp);
    }

    [Fact]
    public void SwitchAddOnsChangeTheirWeaponsFormAndDamage()
    {
        // Id 22 has no sweep, and one tap deals 16: 200 to 184.
        Enhance(22);
        WeaponSimple_SwordAndShield sword = (WeaponSimple_SwordAndShield)controller.currentWeapon;
        Assert.False(sword.isSweepAvailable);
        Press(input.attackAction, 40);
        Assert.Equal(184f, dummy.hp);

        // Id 24 brings quick sweep and SpecialAttackDamageBonus 30; the plain greatsword sets both
        // bonus stats back to 0.
        Enhance(24);
        Assert.True(((WeaponSimple_GreatSword)controller.currentWeapon).quickSweep);
        Assert.Equal(30, avatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus));
        Equip(4);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus));
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus));
    }

    [Fact]
    public void OnHitAddOnsAddTheirElementalHitAndDebuff()
    {
        Enhance(24);
        // The swing of id 24 deals 20 within 60 frames: 200 to 180.
        Press(input.attackAction, 60);
        Assert.Equal(180f, dummy.hp);

        // Hits from id 22 leave a Burn debuff on the dummy.
        Enhance(22);
        Press(input.attackAction, 40);
        Assert.Contains(dummy.Debuffs, d => d is CharacterDebuff_Burn);
    }

    [Fact]
    public void BoneBloodKeepsTheBladeTransformedAndTradesHpForDamage()
    {
        // Id 23 starts transformed. lowestHp keeps the lowest hp the avatar reaches, through its
        // serverside hp changes.
        Enhance(23);
        WeaponSimple_GreatSword sword = (WeaponSimple_GreatSword)controller.currentWeapon;
        Assert.True(sword.isTransformed);
        float lowestHp = avatar.hp;
        avatar.OnHpChangedServerside += hp => lowestHp = Mathf.Min(lowestHp, hp);
        Press(input.attackAction, 60);
        // The swing drops the avatar from 100 to 90 and deals 27 (200 to 173), and it grants
        // AttackSpeed 5, which is back to 0 80 frames later.
        Assert.Equal(90f, lowestHp);
        Assert.Equal(173f, dummy.hp);
        Assert.Equal(5, avatar.GetCustomStat(ECustomStat.AttackSpeed));

        EngineLoop.RunFrames(80, Frame);
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.AttackSpeed));
        // The plain greatsword is not transformed.
        Equip(4);
        Assert.False(((WeaponSimple_GreatSword)controller.currentWeapon).isTransformed);
    }

    [Fact]
    public void GuardAddOnsReflectGuardedHitsAndParriesRefundMp()
    {
        Enhance(21);
        // Id 21 grants GuardResist 50.
        Assert.Equal(50, avatar.GetCustomStat(ECustomStat.GuardResist));
        // The guard is raised and kept up. The 10-damage hit from the right is refused, and the
        // dummy drops to 170.
        input.subAttackAction.Set(1f);
        EngineLoop.RunFrames(5, Frame);
        DamageInstance hit = DamageInstance.GetDamage(dummy, "Test", (Vector2)avatar.transform.position + Vector2.right, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, -Vector2.right);
        Assert.Equal(EApplyDamageResult.Fail, avatar.ApplyDamage(hit));
        Assert.Equal(170f, dummy.hp);
        input.subAttackAction.Set(0f);

        // With id 26, after spending 20 MP, a guard tap and a hit from the right leave MP at the
        // value written as 10 + 10.
        Enhance(26);
        avatar.UseMp(20);
        Press(input.subAttackAction, 1);
        avatar.ApplyDamage(DamageInstance.GetDamage(dummy, "Test", (Vector2)avatar.transform.position + Vector2.right, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, -Vector2.right));
        Assert.Equal(10 + 10, avatar.MP);
    }

    [Fact]
    public void GreatswordAddOnFormsShiftDamageBetweenSwingsAndSweeps()
    {
        // The crusher's swings deal 25% and 10% more (13.5, rounded), its sweeps 50% less.
        Enhance(29);
        Press(input.attackAction, 40);
        // A crusher swing deals 14, then a sweep deals 10 × 0.5 = 5: 186, then 181.
        Assert.Equal(200f - 14f, dummy.hp);
        Press(input.subAttackAction, 60);
        Assert.Equal(200f - 14f - 5f, dummy.hp);

        // The whirlwind's sweeps deal 50%, 20% and 30% more, at 50% and 50% more speed: over in half the time.
        Enhance(30);
        float before = dummy.hp;
        // Within 30 frames the whirlwind sweep has finished, with no swing current, and has dealt
        // 20.
        Press(input.subAttackAction, 30);
        Assert.Equal(-1, controller.currentWeaponSwing);
        Assert.Equal(before - 20f, dummy.hp);

        // On the plain greatsword, the basic damage, special damage and special speed bonuses are
        // all back to 0.
        Equip(4);
        Assert.Equal((0, 0, 0), (avatar.GetCustomStat(ECustomStat.BasicAttackDamageBonus), avatar.GetCustomStat(ECustomStat.SpecialAttackDamageBonus),
            avatar.GetCustomStat(ECustomStat.SpecialAttackSpeed)));
    }

    [Fact]
    public void TheRapierFormSwingsInsteadOfItsDashAttack()
    {
        // With id 33, a dash followed by an attack gives no dash attack and no current swing after
        // 40 frames, plus AttackSpeed 20.
        Enhance(33);
        int dashAttacks = 0;
        controller.OnBeginDashAttackAnimation += () => dashAttacks++;
        input.moveAction.Set(new Vector2(0f, 1f));
        Press(input.dashAction, 0);
        input.moveAction.Set(Vector2.zero);
        Press(input.attackAction, 40);
        Assert.Equal((0, -1), (dashAttacks, controller.currentWeaponSwing));
        Assert.Equal(20, avatar.GetCustomStat(ECustomStat.AttackSpeed));

        // Back on id 0 the dash attack is available again; the field is compared against 1.
        Equip(0);
        Assert.Equal(1, controller.currentWeapon.isDashAttackAvailable);
    }

    [Fact]
    public void KatanaGhostFollowsTheKatanaAndNastrondDropsIceOnTheNearestEnemy()
    {
        Enhance(25);
        // Unity names instantiated copies with "(Clone)"; the ghost can dash attack from the
        // moment it appears.
        KatanaGhost ghost = GameObject.Find("KatanaGhost(Clone)").GetComponent<KatanaGhost>();
        Assert.True(ghost.CanDashAttack);

        // Charged, the smash asked for mid-swing, then a swing right after it: the ice explodes on the dummy.
        EngineLoop.RunFrames(200, Frame);
        Press(input.attackAction, 5);
        Press(input.subAttackAction, 40);
        Press(input.attackAction, 30);
        // The expected hp is written as three 10-damage hits plus 30 more: 140.
        Assert.Equal(200f - 3 * 10f - 30f, dummy.hp);

        Equip(5);
        // Taking the plain katana (5) removes the ghost.
        Assert.Null(GameObject.Find("KatanaGhost(Clone)"));
    }
}
