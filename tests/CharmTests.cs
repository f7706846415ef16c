/*
 * Drives a booted game frame by frame to test charms: each test gives charms by name, presses
 * input actions for single frames, steps the engine, and checks the dummy's health, the avatar's
 * stats, MP and speed, and UI elements. xUnit builds a new instance for each test, so the
 * constructor boots, picks profile 1 and finds the dummy afresh every time. The helpers share the
 * avatar, input and dummy fields, and each one ends by running frames so that the effects have
 * settled before the caller asserts. The dummy starts each test at 200 health and the avatar at
 * 100 max HP and 50 max MP, as the asserts show.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The charms of Items.xml put into the player's inventory, as the charm keeper gives them, and taken out.</summary>
public partial class CharmTests : EngineTest
{
    readonly PlayerAvatar avatar;
    readonly PlayerInputController input;
    readonly UnitAvatar dummy;

    public CharmTests()
    {
        // Boot must come first; the 90 frames let the profile's scene settle before the input
        // controller and the dummy are looked up.
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
        input = PlayerInputController.Instance;
        // First throws if no unit is a dummy, so every test here needs one in the starting scene.
        dummy = UnitAvatar.AllUnits.First(unit => unit.monsterType == EMonsterType.Dummy);
    }

    NewItemOwnInstance Give(string charm)
    {
        // Range(1101, 200) scans ids 1101 to 1300; First throws if no item there has the given
        // name.
        int id = Enumerable.Range(1101, 200).First(i => ItemDatabase.FindItemById(i)?.name == charm);
        avatar.Inventory.AddItemsWithGenerateInstanceID(id, new[] { new ItemMetadata(-1, id, 1) });
        EngineLoop.RunFrames(2, Frame);
        // Single throws if the inventory holds the id twice, so a charm can be given only once per
        // test through this helper.
        return avatar.Inventory.inventoryMatrix.Values.Single(item => item.EntityID == id);
    }

    void Take(NewItemOwnInstance item)
    {
        // The force removal sits inside the Permission scope, which is disposed when the using
        // block ends.
        using (new GridInventory.Permission(avatar.Inventory))
        {
            avatar.Inventory.ForceRemoveItem(item.Position);
        }
        // The two frames let the charm's effects come off before the caller checks stats.
        EngineLoop.RunFrames(2, Frame);
    }

    void QuickSlot(Vector2 aim, int framesAfter)
    {
        // The aim is set before the press so the cast reads it on that frame.
        input.aimAction.Set(aim);
        // The quick slot is held for exactly one frame and then released, making a single press.
        input.quickSlotAction.Set(1f);
        EngineLoop.RunFrame(Frame);
        input.quickSlotAction.Set(0f);
        EngineLoop.RunFrames(framesAfter, Frame);
    }

    [Fact]
    public void ActiveCharmCastsFromTheQuickSlotOnlyWhileEnabledAndOffCooldown()
    {
        NewItemOwnInstance volley = Give("Charm_FireBulletInRange");
        Assert.Contains("- Cast it from the quick slot; it recovers in 3 s.", volley.Charm.GetEffectString(0, 0, 0, false));
        avatar.SetPosition(dummy.transform.position + new Vector3(-2f, 0f), true);
        // With the inventory disabled the cast must fail with the common failure message and leave
        // the dummy at 200.
        avatar.Inventory.GlobalDisable();
        QuickSlot(dummy.transform.position, 60);
        Assert.Equal(Loc._("SystemMessage_UseSkillFailed_Common"), UIManager.Instance.GetElement<UI_SystemMessage>().Message);
        Assert.Equal(200f, dummy.hp);

        avatar.Inventory.GlobalEnable();
        QuickSlot(dummy.transform.position, 90);
        float afterVolley = dummy.hp;
        Assert.Equal(200f - 3 * 10f, afterVolley); // its three bullets (countByLevel 3)
        // Only 152 frames have passed since the last cast, under the 3 s recovery, so the dummy's
        // health must not change.
        QuickSlot(dummy.transform.position, 60);
        Assert.Equal(afterVolley, dummy.hp);
        // The extra 180 frames carry the total well past the 3 s recovery, so the next press casts
        // again.
        EngineLoop.RunFrames(180, Frame);
        QuickSlot(dummy.transform.position, 90);
        Assert.Equal(afterVolley - 3 * 10f, dummy.hp);
    }

    [Fact]
    public void ThunderousStepsSetTheUnitsOnTheirWayAlightOnce()
    {
        Give("Charm_ThunderousSteps");
        avatar.SetPosition(dummy.transform.position + new Vector3(-2.4f, 0f), true);
        QuickSlot(dummy.transform.position, 30);
        Assert.Single(dummy.Debuffs, debuff => debuff.ID == "BURN" && debuff.NetworkAttacker == avatar);
        // the burn's six ticks, whenever the step's strike landed
        EngineLoop.RunFrames(240, Frame);
        // 194 is six points below 200; the 240 frames give every tick time to land.
        Assert.Equal(194f, dummy.hp);
    }

    [Fact]
    public void UtilityCastsHealMpAndPlantAFlagThatSpeedsTheOwnerNearIt()
    {
        NewItemOwnInstance heal = Give("Charm_MpHeal");
        avatar.UseMp(40);
        QuickSlot(avatar.transform.position, 5);
        // The 40 spent leave 10 of 50, so 35 means the cast gave back 25.
        Assert.Equal(35, avatar.MP);
        // The heal charm is taken first so that the quick slot then holds the flag.
        Take(heal);

        Give("Charm_TheFlagOfCheer");
        QuickSlot(avatar.transform.position, 5);
        Assert.Equal(1.1f, avatar.moveSpeedMultiplier, 3);
        // After 15 seconds the flag's speed bonus has worn off.
        EngineLoop.RunFrames(15 * 60, Frame);
        Assert.Equal(1f, avatar.moveSpeedMultiplier, 3);
    }

    [Fact]
    public void StatCharmAddsWhileHeldSwapsOnLevelAndIsTakenBackOnRemoval()
    {
        NewItemOwnInstance hp = Give("Charm_IncreaseHP");
        // Level 1 adds 10 to the base 100, and the enchant raises it to 20.
        Assert.Equal(110, avatar.MaxHp);
        avatar.Inventory.Enchant(hp.Position);
        Assert.Equal(120, avatar.MaxHp);
        Take(hp);
        Assert.Equal(100, avatar.MaxHp);

        NewItemOwnInstance carrot = Give("Charm_CarrotCharm");
        GameObject heart = UIManager.Instance.GetElement<UI_HPBar>().carrotHeart;
        // The carrot adds 5 to both max HP and max MP and shows the heart on the HP bar; removal
        // undoes all three.
        Assert.Equal((105, 55, true), (avatar.MaxHp, avatar.MaxMp, heart.activeSelf));
        Take(carrot);
        Assert.Equal((100, 50, false), (avatar.MaxHp, avatar.MaxMp, heart.activeSelf));

        // a cell raised past the top of a charm's table (the Chintamani's +3) gives the table's top entry
        NewItemOwnInstance ap = Give("Charm_IncreaseAP");
        // The temporary dungeon level is added before the enchant, so the cell ends above the
        // charm's table.
        avatar.Inventory.AddDungeonTempLevel(ap.Position, 3);
        avatar.Inventory.Enchant(ap.Position);
        Assert.Equal(20, Stat("AP"));
        Take(ap);
        Assert.Equal(0, Stat("AP"));
    }

    [Fact]
    public void TheMPRegenCharmGivesBackItsMPEachSecond()
    {
        Give("Charm_IncreaseMPRegen");
        avatar.UseMp(20);
        // Spending 20 leaves 30, so 35 is five more; the 0.1 past five seconds lets the fifth
        // second's gain land before the check.
        Run(5.1f);
        Assert.Equal(35, avatar.MP);
    }

    /// <summary>
    /// Reads a custom stat by its keyword name.
    /// </summary>
    int Stat(string keyword) => avatar.GetCustomStatUnsafe(keyword);

    void Hurt(float damage)
    {
        // The dummy is given as the damage source at the avatar's position, with Projectile type;
        // the two frames let health-based effects react.
        avatar.ApplyDamage(DamageInstance.GetDamage(dummy, "Test", avatar.transform.position, uint.MaxValue, damage, EDamageType.Projectile));
        EngineLoop.RunFrames(2, Frame);
    }

    [Fact]
    public void FireIceFollowsItsColumnInTheGrid()
    {
        NewItemOwnInstance fireIce = Give("Charm_FireIce");
        // In its first cell the charm gives +2 fire and -2 ice against the 20 baseline.
        Assert.Equal((22, 18), (Stat("FireDamage"), Stat("IceDamage")));
        // Moving it to column 4, row 0 flips the split to 18 fire and 22 ice.
        avatar.Inventory.Swap(fireIce.XIdx, fireIce.YIdx, 4, 0);
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal((18, 22), (Stat("FireDamage"), Stat("IceDamage")));
        // Single works here because the swap left the moved charm as the only item.
        Take(avatar.Inventory.inventoryMatrix.Values.Single());
        Assert.Equal((20, 20), (Stat("FireDamage"), Stat("IceDamage")));
    }

    [Fact]
    public void ConditionCharmsFollowHealthAndPeace()
    {
        NewItemOwnInstance peaceful = Give("Charm_IncreasePeacefulMoveSpeed");
        Assert.Equal(1.1f, avatar.moveSpeedMultiplier, 3);
        Take(peaceful);
        Assert.Equal(1f, avatar.moveSpeedMultiplier, 3);

        Give("Charm_IncreaseAllDamageByHP");
        UI_BlueRingEffect ring = UIManager.Instance.GetElement<UI_BlueRingEffect>();
        // At full health the bonus is 10 and the blue ring is open.
        Assert.Equal((10, true), (Stat("AllDamageBonus"), ring.IsOpened));
        Hurt(30f);
        // 30 damage is enough to drop both the bonus and the ring.
        Assert.Equal((0, false), (Stat("AllDamageBonus"), ring.IsOpened));
    }

    [Fact]
    public void TheQuestBoardOpensTheMapUnderTheBlueRing()
    {
        Give("Charm_IncreaseAllDamageByHP");
        Assert.True(UIManager.Instance.GetElement<UI_BlueRingEffect>().IsOpened);
        // The walk right for 150 frames, then 240 idle frames, bring the avatar to the fountain,
        // whose tutorial opens.
        avatar.transform.position = new Vector3(3, 4);
        input.moveAction.Set(new Vector2(1, 0));
        EngineLoop.RunFrames(150, Frame);
        input.moveAction.Set(Vector2.zero);
        EngineLoop.RunFrames(240, Frame);
        // the fountain's tutorial, two pages
        for (int page = 0; page < 2; page++)
        {
            // Every button named OK is clicked on each page, and a frame is run so the next page
            // can appear.
            foreach (UnityEngine.UI.Button ok in UIManager.Instance.GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.name == "OK").ToArray())
            {
                ok.onClick.Invoke();
            }
            EngineLoop.RunFrame(Frame);
        }
        // The board belongs to the floor generator whose guid matches the avatar's current floor;
        // interact is done half a unit below it.
        Transform board = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).GetComponentInChildren<QuestSelectionBoard>().transform;
        InteractAt(avatar, board.position + new Vector3(0, -0.5f));
        EngineLoop.RunFrames(60, Frame);
        // Both asserts together show the map panel opened while the blue ring stays open.
        Assert.True(UIManager.Instance.GetElement<UI_BlueRingEffect>().IsOpened);
        Assert.True(UIManager.Instance.GetElement<UI_NewWorldMapPanel>().IsOpened);
    }

    [Fact]
    public void TokenChargesAndIsSpentByAHit()
    {
        NewItemOwnInstance fireFly = Give("Charm_FireFly");
        EngineLoop.RunFrames(60, Frame);
        // After a second the charged token adds 2 to the baseline 20 lightning damage.
        Assert.Equal(22, Stat("LightningDamage"));
        Hurt(5f);
        // One hit spends the token, and seven seconds later it has charged again.
        Assert.Equal(20, Stat("LightningDamage"));
        EngineLoop.RunFrames(7 * 60, Frame);
        Assert.Equal(22, Stat("LightningDamage"));
        Take(fireFly);
        Assert.Equal(20, Stat("LightningDamage"));

        Give("Charm_BrokenSapphire");
        EngineLoop.RunFrames(15 * 60, Frame);
        // At 15 seconds the evasion is still 0; two seconds later it reads 100.
        Assert.Equal(0, Stat("ABSOLUTEEVASION"));
        EngineLoop.RunFrames(2 * 60, Frame);
        Assert.Equal(100, Stat("ABSOLUTEEVASION"));
    }

    [Fact]
    public void MpSpentStacksMaxMpOncePerGateAndTheMidSaveKeepsTheStack()
    {
        NewItemOwnInstance waterBag = Give("Charm_WaterBag");
        avatar.UseMp(5);
        EngineLoop.RunFrames(2, Frame);
        // The two spends are only two frames apart, so max MP rises once, from 50 to 51.
        avatar.UseMp(5);
        Assert.Equal(51, avatar.MaxMp);
        // Five seconds later another spend counts again and brings it to 52.
        EngineLoop.RunFrames(5 * 60, Frame);
        avatar.UseMp(5);
        Assert.Equal(52, avatar.MaxMp);
        // The session is saved while the stack is 52, before the bag is removed.
        avatar.spawner.SaveCurrentSessionData();
        Take(waterBag);
        Assert.Equal(50, avatar.MaxMp);

        // Putting back the same instance ID at the same position brings back the saved stack of
        // 52.
        avatar.Inventory.AddItemAtPosition(new ItemMetadata(waterBag.InstanceID, waterBag.EntityID, 1), waterBag.Position, 0, false);
        Assert.Equal(52, avatar.MaxMp);
    }

    [Fact]
    public void AGuardRaisesTheBasicAttackDamageItsTextGives()
    {
        Give("Charm_AddBuffFromBlocking");
        GuardTheDummysBlow();
        EngineLoop.RunFrames(2, Frame);
        // The guard adds 10 to basic attack damage and leaves attack speed at 0.
        Assert.Equal((10, 0), (Stat("BasicAttackDamageBonus"), Stat("AttackSpeed")));
    }

    void SwingAtTheDummy(float distance, int swings)
    {
        // Weapon slot 0 is equipped, and the ten frames let it finish before the avatar is placed.
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 0);
        EngineLoop.RunFrames(10, Frame);
        avatar.SetPosition(dummy.transform.position + new Vector3(-distance, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        for (int i = 0; i < swings; i++)
        {
            // Each swing is a one-frame press followed by 16 frames; with two swings the second
            // one is the combo's final swing, as the critical test shows.
            input.attackAction.Set(1f);
            EngineLoop.RunFrame(Frame);
            input.attackAction.Set(0f);
            EngineLoop.RunFrames(16, Frame);
        }
        // The last 30 frames let the final hit land before the caller reads the dummy's health.
        EngineLoop.RunFrames(30, Frame);
    }

    [Fact]
    public void CloseHitsDealMore()
    {
        Give("Charm_TooCloseDamage");
        SwingAtTheDummy(1.2f, 1);
        // A swing at 1.2 takes 10, and at 0.8 it takes 11, from 190 down to 179.
        Assert.Equal(190f, dummy.hp);
        SwingAtTheDummy(0.8f, 1);
        Assert.Equal(179f, dummy.hp);
    }

    [Fact]
    public void TheLastSwingOfTheComboDealsMoreUnderTheCrown()
    {
        Give("Charm_IncreaseLastAttackDamage_SwordAndShield");
        Assert.NotNull(GameObject.Find("CharmCrown(Clone)"));
        SwingAtTheDummy(1.2f, 2);
        // Two plain swings would leave 180, so the final swing's extra damage is 2.
        Assert.Equal(178f, dummy.hp);
    }

    [Fact]
    public void OnlyTheFinalComboSwingGetsTheCriticalBonus()
    {
        Give("Charm_FinalComboCritical");
        var swings = new System.Collections.Generic.List<(bool, float)>();
        // The handler records, for each swing projectile, whether it was the final swing and its
        // added critical chance.
        avatar.GetComponent<WeaponControllerSimple>().OnSwingCreated += (final, projectile) => swings.Add((final, projectile.additionalCriticalChancePercent));
        SwingAtTheDummy(1.2f, 2);
        Assert.Equal(new[] { (false, 0f), (true, 10f) }, swings);
    }

    [Fact]
    public void HitsProcAnExtraIceStrike()
    {
        Give("Charm_FrostiumRing");
        SwingAtTheDummy(1.2f, 1);
        // One plain swing takes 10, so the extra ice strike adds another 10.
        Assert.Equal(180f, dummy.hp);
    }

    [Fact]
    public void SweepThrowsABulletThatBurnsAndTheBladeFlamesWhileHeld()
    {
        Give("Charm_CreateBulletOnSweep");
        // Weapon slot 4 is equipped, and the sub attack is pressed for one frame as the sweep.
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 4);
        EngineLoop.RunFrames(10, Frame);
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.5f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        input.subAttackAction.Set(1f);
        EngineLoop.RunFrame(Frame);
        input.subAttackAction.Set(0f);
        EngineLoop.RunFrames(60, Frame);
        // The sweep and its bullet take 31 in total, and the bullet leaves the avatar's burn.
        Assert.Equal(169f, dummy.hp);
        Assert.Contains(dummy.Debuffs, debuff => debuff.ID == "BURN" && debuff.NetworkAttacker == avatar);

        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 0);
        EngineLoop.RunFrames(10, Frame);
        NewItemOwnInstance flame = Give("Charm_FlameWeapon");
        WeaponBody blade = avatar.GetComponent<WeaponControllerSimple>().currentWeapon.mainWeaponBody;
        // While the flame charm is held the blade carries a particle system, and it is gone once
        // the charm is taken.
        Assert.NotNull(blade.GetComponentInChildren<ParticleSystem>());
        Take(flame);
        EngineLoop.RunFrames(2, Frame);
        Assert.Null(blade.GetComponentInChildren<ParticleSystem>());
    }

    [Fact]
    public void LuckyAttackThrowsCardsThatHomeInOnTheUnitBehind()
    {
        Give("Charm_PallasCard");
        avatar.AddCustomStat(ECustomStat.Luck, 10);
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 0);
        EngineLoop.RunFrames(30, Frame);
        // The dummy stands three units above the avatar while the avatar aims seven units below
        // itself, so the dummy is behind the swing.
        dummy.SetPosition(new Vector3(3f, 20f), true);
        avatar.SetPosition(new Vector3(3f, 17f), true);
        input.aimAction.Set(new Vector2(3f, 10f));
        input.attackAction.Set(1f);
        EngineLoop.RunFrame(Frame);
        input.attackAction.Set(0f);
        EngineLoop.RunFrames(90, Frame);
        // The bound is 200 - 20/3 * 2.9, about 180.67, so the dummy must lose at least about
        // 19.33.
        Assert.True(dummy.hp <= 200f - 20f / 3f * 2.9f, $"dummy at {dummy.hp}");
    }

    [Fact]
    public void ChargedKatanaCharmRaisesOneDashAttack()
    {
        Give("Charm_KatanaEnhancedDashAttackActivator");
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 5);
        // 150 frames pass before the first dash, giving the charm time to charge.
        EngineLoop.RunFrames(150, Frame);
        float[] lost = new float[2];
        for (int i = 0; i < 2; i++)
        {
            float before = dummy.hp;
            avatar.SetPosition(dummy.transform.position + new Vector3(-2.5f, 0f), true);
            input.aimAction.Set((Vector2)dummy.transform.position);
            // Dash and move are held together for one frame, then attack is pressed on the next
            // frame to make a dash attack.
            input.moveAction.Set(new Vector2(1f, 0f));
            input.dashAction.Set(1f);
            EngineLoop.RunFrame(Frame);
            input.dashAction.Set(0f);
            input.moveAction.Set(Vector2.zero);
            input.attackAction.Set(1f);
            EngineLoop.RunFrame(Frame);
            input.attackAction.Set(0f);
            EngineLoop.RunFrames(40, Frame);
            lost[i] = before - dummy.hp;
        }
        // The second attack must land, and the first must deal at least 1.3 times as much, less 1
        // point of slack.
        Assert.True(lost[1] > 0f && lost[0] >= lost[1] * 1.3f - 1f, $"lost {lost[0]}, then {lost[1]}");
    }

    [Fact]
    public void ThunderousStepsFindABattleEnemyByItsHitbox()
    {
        Give("Charm_ThunderousSteps");
        GameObject go = Object.Instantiate(Resources.Load<GameObject>("Units/Slime"), new Vector3(3f, 15f), Quaternion.identity);
        // The slime is spawned on the network server so it takes part in the game as a unit.
        Mirror.NetworkServer.Spawn(go);
        UnitAvatar slime = go.GetComponent<UnitAvatar>();
        // The avatar stands 2.4 units left of the slime, as in the dummy test.
        avatar.SetPosition(new Vector3(0.6f, 15f), true);
        QuickSlot(slime.transform.position, 30);
        Assert.Single(slime.Debuffs, debuff => debuff.ID == "BURN" && debuff.NetworkAttacker == avatar);
    }

    [Fact]
    public void FlameSwordFallReturnsTheCombosSwordsThenCoolsDown()
    {
        NewItemOwnInstance fall = Give("Charm_FlameSwordFall");
        ComboEffect_FlameSword combo = (ComboEffect_FlameSword)avatar.Inventory.FindComboEffect("FLAMESWORD");
        Assert.Equal(0, combo.SwordCount);
        QuickSlot(avatar.transform.position, 10);
        // The cast fills the combo to its maximum and starts the cooldown, whose ratio is above
        // 0.9 right after.
        Assert.Equal(combo.maxSwordCount, combo.SwordCount);
        Assert.True(((Charm_Active)fall.Charm).GetCooldownRatio() > 0.9f);
        EngineLoop.RunFrames(15 * 60, Frame);
        Assert.Equal(0f, ((Charm_Active)fall.Charm).GetCooldownRatio());
    }

    [Fact]
    public void FlameSwordAutoBringsASwordBackAtItsIntervalUpToTheMax()
    {
        Give("Charm_FlameSwordAuto");
        ComboEffect_FlameSword combo = (ComboEffect_FlameSword)avatar.Inventory.FindComboEffect("FLAMESWORD");
        // At six seconds no sword has come back; one arrives by seven seconds plus two frames.
        EngineLoop.RunFrames(6 * 60, Frame);
        Assert.Equal(0, combo.SwordCount);
        EngineLoop.RunFrames(60 + 2, Frame);
        Assert.Equal(1, combo.SwordCount);
        // Three more seven-second intervals reach the maximum.
        EngineLoop.RunFrames(7 * 60 * 3, Frame);
        Assert.Equal(combo.maxSwordCount, combo.SwordCount);
    }

    [Fact]
    public void FrostRelicChargesFiresOnASwingAndTheIceSwordAnswersIt()
    {
        Give("Charm_AirSlash");
        Give("Charm_IceSword");
        EngineLoop.RunFrames(4 * 60, Frame);
        SwingAtTheDummy(1.2f, 1);
        // After four seconds of charging, one swing takes 20 and leaves MP at 46, and the ice
        // sword appears.
        Assert.Equal((180f, 46), (dummy.hp, avatar.MP));
        Assert.NotNull(GameObject.Find("CharmIceSword(Clone)"));

        SwingAtTheDummy(1.2f, 1);
        // The second swing takes only 10 and leaves MP unchanged; five seconds later the ice sword
        // is gone.
        Assert.Equal((170f, 46), (dummy.hp, avatar.MP));
        EngineLoop.RunFrames(5 * 60, Frame);
        Assert.Null(GameObject.Find("CharmIceSword(Clone)"));
    }

    [Fact]
    public void TheBurnCharmRaisesWeaponDamageByTheOwnersBurnStacksOnly()
    {
        Charm_BurnWeaponDamage charm = (Charm_BurnWeaponDamage)Give("Charm_BurnWeaponDamage").Charm;
        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Frostbite"), avatar);
        EngineLoop.RunFrames(15, Frame);
        // Frostbite from the avatar gives no bonus, so only burn stacks count.
        Assert.Equal(0, avatar.GetCustomStat(ECustomStat.FinalWeaponDamage));

        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Burn"), avatar);
        EngineLoop.RunFrames(15, Frame);
        // The expected value is the charm's own table entry for its current level.
        Assert.Equal(charm.addDamageByStackedBurn[charm.CurrentLevelToIdx()], avatar.GetCustomStat(ECustomStat.FinalWeaponDamage));
    }

    [Fact]
    public void AFlameAreaWithNoOwnerStillTicksOnTheUnitInIt()
    {
        // The training dummy has no body for the flames to find; a slime stands in the area.
        UnitAvatar slime = UnitDatabase.GetSpawnEntity("Slime").Spawn(0, dummy.transform.position + new Vector3(0f, 4f), null);
        Mirror.NetworkServer.Spawn(slime.gameObject);
        // The flame area has no owner, a radius of 2 and a last argument of 3.
        DungeonManager.Instance.CreateFlameGround(null, slime.transform.position, 2f, 3);
        int ticks = 0;
        // Only hits whose id is FlameGround are counted.
        slime.OnDamagedServerside += hit => { if (hit.id == "FlameGround") ticks++; };
        System.IO.TextWriter log = System.Console.Error;
        System.IO.StringWriter errors = new System.IO.StringWriter();
        // Standard error is captured so that logged exceptions can be checked; the finally block
        // restores it even if the run throws.
        System.Console.SetError(errors);
        try
        {
            Run(1.5f);
        }
        finally
        {
            System.Console.SetError(log);
        }
        Assert.DoesNotContain("Exception", errors.ToString());
        // 1.5 seconds in the area gives three ticks.
        Assert.Equal(3, ticks);
    }
}
