/*
 * Checks charm effects end to end: each test gives charms to the avatar, advances the engine with
 * EngineLoop.RunFrames so timed and per-frame effects run, then asserts on hp, stats, inventory or
 * spawned objects. Damage comes either from direct ApplyDamage and ApplyDebuff calls or from
 * setting the shared input actions and letting frames pass, so the order of placing, aiming,
 * pressing and running frames matters. The assertions treat 200 as the dummy's full hp and 100 as
 * the avatar's. GuardTheDummysBlow and AutoCastBoltsAtTheDummy build the guard and auto-cast
 * setups that several tests share.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>The charms of Items.xml from 1201, given as the second charm keeper gives them.</summary>
public partial class CharmTests
{
    /// <summary>
    /// Loads a prefab from Resources and returns its T component. If the path names no prefab,
    /// Resources.Load yields null and the GetComponent call throws.
    /// </summary>
    T Loaded<T>(string path) where T : Component => Resources.Load<GameObject>(path).GetComponent<T>();

    [Fact]
    public void DebuffsPutOnFoesFeedTheFrostAndIgniteCharms()
    {
        Give("Charm_FrozenMemory");
        Give("Charm_MagmaBead");
        EngineLoop.RunFrames(40, Frame);
        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Frostbite"), avatar);
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(21, Stat("IceDamage"));

        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Burn"), avatar);
        // Burn takes the dummy from 200 to 195 at once.
        Assert.Equal(195f, dummy.hp);
        // A second Burn on the already burning dummy leaves it at 195, so reapplying adds no
        // further immediate damage.
        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Burn"), avatar);
        Assert.Equal(195f, dummy.hp);
    }

    [Fact]
    public void KillingABurningFoeBlastsThoseBesideIt()
    {
        Give("Charm_BurnExplosion");
        // A second dummy half a unit to the right is the bystander that the blast should reach.
        GameObject other = Object.Instantiate(Resources.Load<GameObject>("Unit/TrainingDummy"), dummy.transform.position + new Vector3(0.5f, 0f), Quaternion.identity);
        NetworkServer.Spawn(other);
        EngineLoop.RunFrames(2, Frame);
        dummy.ApplyDebuff(Loaded<CharacterDebuff>("Debuff/Burn"), avatar);
        // uint.MaxValue sets every bit of the hostile-layer mask, and the 500 damage is far past
        // the dummy's 200 hp, so the burning dummy dies.
        dummy.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", dummy.transform.position, uint.MaxValue, 500f, EDamageType.Normal));
        EngineLoop.RunFrames(2, Frame);
        // 190 means the blast dealt 10, taking the bystander to start at the same 200.
        Assert.Equal(190f, other.GetComponent<UnitAvatar>().hp);
    }

    [Fact]
    public void AParryStrikesBackAtTheAttacker()
    {
        Give("Charm_VenomSporePouch");
        Give("Charm_GuardCounter");
        GuardTheDummysBlow();
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(100f, avatar.hp);
        // The avatar keeps its 100 while the dummy loses 46, in parts of 26 and 20.
        Assert.Equal(200f - 26f - 20f, dummy.hp);
    }

    /// <summary>The avatar guards with the sword and shield beside the dummy as the dummy strikes it.</summary>
    void GuardTheDummysBlow(int weaponId = 0)
    {
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, weaponId);
        // The avatar stands 1.2 units left of the dummy, so the blow's direction (-1, 0) points
        // from the dummy toward it.
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.2f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        // The guard is held for 3 frames before the blow so that it is already up when the damage
        // lands; the helper leaves subAttackAction at 1, so the guard stays held afterwards.
        input.subAttackAction.Set(1f);
        EngineLoop.RunFrames(3, Frame);
        avatar.ApplyDamage(DamageInstance.GetDamage(dummy, "Test", dummy.transform.position, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, new Vector2(-1f, 0f)));
    }

    [Fact]
    public void TheWishJewelRevivesOnceAndIsSpent()
    {
        Give("Charm_Chintamani");
        // 150 damage is more than the avatar's 100. Surviving at 50 hp with an empty inventory
        // shows the jewel revived it and was used up.
        Hurt(150f);
        Assert.False(avatar.IsDead);
        Assert.Equal(50f, avatar.hp);
        Assert.Empty(avatar.Inventory.inventoryMatrix.Values);
        EngineLoop.RunFrames(5 * 60, Frame);
        Hurt(150f);
        // With the jewel gone, the second 150 is lethal.
        Assert.True(avatar.IsDead);
    }

    [Fact]
    public void TheFirstTradeWithEachMerchantPays()
    {
        Give("Charm_TradeMoney");
        avatar.OnTradeBeginServerside("Merchant_A");
        avatar.OnTradeBeginServerside("Merchant_A");
        avatar.OnTradeBeginServerside("Merchant_B");
        // Three trades with two distinct merchants give 200, 100 for each merchant, and the repeat
        // trade with Merchant_A pays nothing.
        Assert.Equal(200, avatar.Money);
        Assert.Equal("100 gold from your first trade with this merchant", UIManager.Instance.GetElement<UI_SystemMessage>().Message);
    }

    [Fact]
    public void CosmeticCharmsSwapTheDashEffectsAndRaiseWings()
    {
        Give("Charm_FlameDash");
        Give("Charm_SwordOfLight");
        // The flame dash charm turns off the default dash effect, and an upward dash spawns
        // FlameDashUp in its place.
        Assert.False(avatar.IsCreateDashFxEnabled);
        avatar.OnDashServerside(new Vector2(0f, 1f), true);
        Assert.NotNull(GameObject.Find("FlameDashUp(Clone)"));
        Assert.NotNull(GameObject.Find("CharmWing(Clone)"));
    }

    [Fact]
    public void MarkerCharmsCarryTheirStatusTablesAndInertOnesChangeNothing()
    {
        NewItemOwnInstance allDamage = Give("Charm_IncreaseAllDamage");
        Assert.Equal(5, Stat("AllDamageBonus"));
        // Taking the charm away removes its +5, so the 0 below is not left over from it.
        Take(allDamage);
        Give("Charm_SwordDamage");
        Give("Charm_MinimumLightning");
        Assert.Equal((0, 20), (Stat("AllDamageBonus"), Stat("LightningDamage")));
        SwingAtTheDummy(1.2f, 1);
        // One swing takes the dummy from 200 to 190, the same 10 a plain swing deals elsewhere, so
        // neither charm changes the hit.
        Assert.Equal(190f, dummy.hp);
    }

    [Fact]
    public void OrbitingBladesAndTheFeatherHitFoesWithoutInput()
    {
        NewItemOwnInstance chakram = Give("Charm_FireChakram");
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.5f, 0f), true);
        EngineLoop.RunFrames(120, Frame);
        float afterBlades = dummy.hp;
        // In 120 frames at 1.5 units the blades deal 20.
        Assert.Equal(180f, afterBlades);
        Take(chakram);
        EngineLoop.RunFrames(120, Frame);
        // Once the chakram is taken, the next 120 frames deal nothing.
        Assert.Equal(afterBlades, dummy.hp);

        Give("Charm_FireFeather");
        avatar.SetPosition(dummy.transform.position + new Vector3(-4f, 0f), true);
        EngineLoop.RunFrames(4 * 60, Frame);
        Assert.True(dummy.hp < afterBlades, $"dummy at {dummy.hp}");
    }

    [Fact]
    public void SummonedFriendsComeWithTheCharmAndTheBatShootsInBattle()
    {
        NewItemOwnInstance bell = Give("Charm_SummonUnit");
        // Single throws unless exactly one unit follows the avatar, so this also checks that the
        // charm summons only one.
        UnitAvatar soldier = UnitAvatar.AllUnits.Single(unit => unit.Leader == avatar);
        Assert.Equal(avatar.faction, soldier.faction);
        // The tuned staff's jellyfish add-on strengthens the summoned friend while the staff is held.
        int attack = soldier.attack;
        WeaponControllerSimple controller = avatar.GetComponent<WeaponControllerSimple>();
        controller.EquipWeapon(false, 28, true);
        EngineLoop.RunFrames(10, Frame);
        // Integer maths: an attack of 12 gives 12 + 480 / 100 = 16. Equipping weapon 7 then
        // restores the base value.
        Assert.Equal(attack + attack * 40 / 100, soldier.attack);
        controller.EquipWeapon(false, 7, true);
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(attack, soldier.attack);
        Take(bell);
        Assert.DoesNotContain(UnitAvatar.AllUnits, unit => unit.Leader == avatar);

        NewItemOwnInstance planet = Give("Charm_SummonRedPlanet");
        avatar.SetPosition(dummy.transform.position + new Vector3(-3f, 0f), true);
        EngineLoop.RunFrames(60, Frame);
        // Before StartBattle the bat fires nothing, even at 3 units.
        Assert.Equal(200f, dummy.hp);
        avatar.StartBattle();
        EngineLoop.RunFrames(60, Frame);
        Assert.Equal(200f - 5f, dummy.hp); // one bat shot (damageByLevel 5)

        // The bat goes with its charm, shooting nothing on the way (a frame of its Update used to throw).
        GreenBat bat = NetworkServer.spawned.Values.Select(identity => identity.GetComponent<GreenBat>()).Single(b => b);
        System.IO.TextWriter log = System.Console.Error;
        System.IO.StringWriter errors = new System.IO.StringWriter();
        // Console.Error is redirected so that any exception logged while the charm is removed can
        // be checked below; the finally block puts it back even if Take throws.
        System.Console.SetError(errors);
        try
        {
            Take(planet);
        }
        finally
        {
            System.Console.SetError(log);
        }
        // Unity's overloaded == makes a destroyed bat compare equal to null.
        Assert.True(bat == null);
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    [Fact]
    public void TheSummonedFriendComesAlongToTheFloorItsLeaderMovesTo()
    {
        Give("Charm_SummonUnit");
        UnitAvatar soldier = UnitAvatar.AllUnits.Single(unit => unit.Leader == avatar);
        DungeonManager.Instance.MoveFloor(avatar, DungeonManager.Instance.FindFloorByName("RabbitTown_Home").guid);
        EngineLoop.RunFrames(200, Frame);
        // After 200 frames the avatar should have reached the named floor, with the soldier within
        // 1 unit of it.
        Assert.Equal("RabbitTown_Home", DungeonManager.Instance.generatedFloors[avatar.currentFloorGuid].name);
        Assert.True(Vector3.Distance(avatar.transform.position, soldier.transform.position) <= 1f);
    }

    [Fact]
    public void TheSkillBookPutsItsSkillInTheControllerWhileHeld()
    {
        NewItemOwnInstance book = Give("Charm_WeaponSkill");
        WeaponSkillController skills = avatar.GetComponent<WeaponSkillController>();
        // The book adds exactly one equipped skill, and its charm is the one checked.
        Charm_WeaponSkill charm = (Charm_WeaponSkill)skills.equippedSkills.Single().charm;
        charm.AdditionalCost = 50;
        // With AdditionalCost set to 50, CurrentCost reads 45.
        Assert.Equal((45, EWeaponType.ShortSword), (charm.CurrentCost, charm.GetWeaponType()));
        Assert.Equal(0, charm.GetSkillSubActionObject().Level);
        Take(book);
        Assert.Empty(skills.equippedSkills);
    }

    [Fact]
    public void BlowsGatherTheDarkCloudThatCompanionLightningSpends()
    {
        Give("Charm_BasicLightning");
        Give("Charm_CompanionCloud");
        ComboEffect_DarkCloud cloud = (ComboEffect_DarkCloud)avatar.Inventory.FindComboEffect("DARKCLOUD");
        // Two swings gather one cloud.
        SwingAtTheDummy(1.2f, 2);
        Assert.Equal(1, cloud.CloudCount);

        GameObject soldier = Object.Instantiate(Resources.Load<GameObject>("Units/Soldier"), avatar.transform.position, Quaternion.identity);
        NetworkServer.Spawn(soldier);
        UnitAvatar follower = soldier.GetComponent<UnitAvatar>();
        // A projectile counts as companion lightning only when its source has the avatar as
        // leader, which is why the soldier is made a follower.
        follower.SetLeader(avatar, true);
        DamageInstance bolt = DamageInstance.GetDamage(follower, "Test", dummy.transform.position, uint.MaxValue, 5f, EDamageType.Projectile);
        bolt.elementalType = EDamageElementalType.Lightning;
        dummy.ApplyDamage(bolt);
        // The follower's lightning bolt spends the single cloud, leaving 0.
        Assert.Equal(0, cloud.CloudCount);
    }

    [Fact]
    public void TheDarkCloudKatanasFinishingSwingGathersClouds()
    {
        Give("Charm_BasicLightning");
        Give("Charm_CompanionCloud");
        ComboEffect_DarkCloud cloud = (ComboEffect_DarkCloud)avatar.Inventory.FindComboEffect("DARKCLOUD");
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 31, true);
        EngineLoop.RunFrames(10, Frame);
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.2f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        input.attackAction.Set(1f);
        // Attack is held for one frame, then released, and the katana's combo runs out over the
        // next 30 frames.
        EngineLoop.RunFrame(Frame);
        input.attackAction.Set(0f);
        EngineLoop.RunFrames(30, Frame);
        Assert.Equal(3, cloud.CloudCount);
    }

    [Fact]
    public void TheWhitePaperTakesTheKindBothNeighboursShare()
    {
        avatar.Inventory.AddItemsWithGenerateInstanceID(1001, new[] { new ItemMetadata(-1, 1001, 1) });
        NewItemOwnInstance paper = Give("Charm_WhitePaper");
        avatar.Inventory.AddItemsWithGenerateInstanceID(1003, new[] { new ItemMetadata(-1, 1003, 1) });
        EngineLoop.RunFrames(2, Frame);
        // With items 1001 and 1003 around the paper, it takes on the category they share, Fire.
        Assert.Equal(new[] { "Fire" }, paper.Charm.GetItemCategory());

        Take(avatar.Inventory.inventoryMatrix.Values.Single(item => item.EntityID == 1003));
        // Without 1003 the paper has no category.
        Assert.Empty(paper.Charm.GetItemCategory());
    }

    [Fact]
    public void NeighboursMakeTheMagicBesideThemCheaperAndQuicker()
    {
        Give("Charm_RightSpellCooldownHelper");
        Charm_Magic magic = (Charm_Magic)Give("Charm_MagicBolt").Charm;
        NewItemOwnInstance reduce = Give("Charm_ReduceMPCost");
        // The neighbouring helpers give the bolt -10 cost and 30 recovery speed; taking the MP
        // reducer drops only the cost part.
        Assert.Equal((-10, 30), (magic.AdditionalCost, magic.AdditionalcooldownRecoverySpeed));
        Take(reduce);
        Assert.Equal((0, 30), (magic.AdditionalCost, magic.AdditionalcooldownRecoverySpeed));
    }

    /// <summary>The auto caster above the magic bolt, then the given charms; the avatar stands 2 units from the dummy until the first bolt has struck it.</summary>
    Charm_Magic AutoCastBoltsAtTheDummy(params string[] charms)
    {
        Give("Charm_AutoMagic");
        Charm_Magic magic = (Charm_Magic)Give("Charm_MagicBolt").Charm;
        // Swaps the first two slots so the auto caster sits above the bolt, which is what it
        // casts.
        avatar.Inventory.Swap(1, 0, 0, 1);
        foreach (string charm in charms) Give(charm);
        avatar.SetPosition(dummy.transform.position + new Vector3(-2f, 0f), true);
        // 5 * 60 + 30 frames are enough for the first auto cast to reach the dummy 2 units away.
        EngineLoop.RunFrames(5 * 60 + 30, Frame);
        return magic;
    }

    [Fact]
    public void TheAutoCasterCastsTheBoltBelowItAndTheBoltCharmsChangeItsShots()
    {
        Charm_Magic magic = AutoCastBoltsAtTheDummy();
        // The first bolt deals 20.
        Assert.Equal(180f, dummy.hp);

        Give("Charm_BoltMagicMultiShot");
        // Multishot raises the bolt's cost by 50, and over the next 300 frames three shots of 10
        // take the dummy from 180 to 150.
        Assert.Equal(50, magic.AdditionalCost);
        EngineLoop.RunFrames(5 * 60, Frame);
        Assert.Equal(180f - 3 * 10f, dummy.hp);

        Give("Charm_NearMagicBullet");
        avatar.Inventory.Swap(2, 0, 0, 2);
        EngineLoop.RunFrames(5 * 60, Frame);
        // From 150, three bolts of 10 and three of 4 leave 108.
        Assert.Equal(150f - 3 * 10f - 3 * 4f, dummy.hp);

        avatar.Inventory.Swap(0, 1, 3, 1);
        EngineLoop.RunFrames(5 * 60, Frame);
        // After this swap the hp holds at 108, so no bolt lands in those 300 frames.
        Assert.Equal(108f, dummy.hp);
    }

    [Fact]
    public void TheChangeCharmMovesTenPercentFromTheSwordsHitToTheBolts()
    {
        AutoCastBoltsAtTheDummy("Charm_ChangeATKDMGToAPDMG");
        // Its first level takes 10% from the weapon's 10 and gives 10% to the bolt's 20.
        Assert.Equal(200f - 22f, dummy.hp);

        SwingAtTheDummy(1.2f, 1);
        // The swing deals 9, the weapon's 10 less 10%.
        Assert.Equal(200f - 22f - 9f, dummy.hp);
    }

    [Fact]
    public void TheTuningForksChargeOnTheAutoCastersBoltAndTheNextSwingBlasts()
    {
        AutoCastBoltsAtTheDummy("Charm_TuningForks");
        Assert.Equal(180f, dummy.hp);

        SwingAtTheDummy(1.2f, 1);
        // The swing after the forks charge deals more than a plain swing's 10.
        Assert.True(dummy.hp < 180f - 10f, $"HP {dummy.hp}");
    }

    [Fact]
    public void AFlameKillRaisesTheCriticalChanceOfTheNextHitsByOnePercent()
    {
        Give("Charm_FlameGroundKillCrit");
        UnitAvatar slime = UnitDatabase.GetSpawnEntity("Slime").Spawn(0, dummy.transform.position + new Vector3(0f, 4f), null);
        Mirror.NetworkServer.Spawn(slime.gameObject);
        // The 9999 damage of type ElementalEffectDamage kills the slime, which counts as the flame
        // kill.
        Strike(avatar, slime, 9999, damageType: EDamageType.ElementalEffectDamage);
        Assert.True(slime.IsDead);

        // -1 marks that no hit has been seen, so a missing hit fails the assert instead of reading
        // as 0.
        float chance = -1f;
        dummy.OnDamagedServerside += hit => chance = hit.criticalChancePercent;
        SwingAtTheDummy(1.2f, 1);
        Assert.Equal(1f, chance);
    }

    [Fact]
    public void TheSweepWhetstoneWidensTheSweepAndTurnsIntoItsRewardAfterTheKills()
    {
        NewItemOwnInstance stone = Give("Charm_SweepRange");
        Assert.Equal(10, Stat("SpecialAttackRange"));
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 4);
        EngineLoop.RunFrames(10, Frame);
        // 199 damage leaves the dummy at 1 hp, so one sweep finishes it.
        dummy.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", dummy.transform.position, uint.MaxValue, 199f, EDamageType.Normal));
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.5f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        input.subAttackAction.Set(1f);
        // The sub attack is pressed for one frame only, giving a single sweep.
        EngineLoop.RunFrame(Frame);
        input.subAttackAction.Set(0f);
        EngineLoop.RunFrames(60, Frame);
        Assert.True(dummy.IsDead);
        NewItemOwnInstance reward = avatar.Inventory.inventoryMatrix.Values.Single();
        // The reward replaces the whetstone in place: item 1001 takes its instance ID and
        // position, and the range bonus goes away with it.
        Assert.Equal((1001, stone.InstanceID, stone.Position), (reward.EntityID, reward.InstanceID, reward.Position));
        Assert.Equal(0, Stat("SpecialAttackRange"));
    }
}
