/*
 * Boots a profile, then spawns dungeon floors from Resources and drives the frame loop to check
 * how world props respond to the avatar. Each check puts the avatar next to a prop, reaches it
 * through Interact, Hit, clicks on named UI buttons or direct setup calls, and then runs frames
 * until the prop has acted. The constructor's boot and its 90 frames come before every check.
 * Floor, Interact and Hit keep to the setup order that these props need. Gold amounts assume the
 * profile starts with none: the gate check pays 60 and keeps 10.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pickups, EXP sources, healing stations, inventory growth, breakables, the
/// town's repair, the anvil, the paid gate, the iron maiden, the magic fountain, the mystic pot and
/// the traps, on the floors the start builds. Hits come as a weapon's would: a DamageInstance from the avatar.
/// </summary>
public class WorldPropTests : EngineTest
{
    /// <summary>
    /// The player avatar chosen for profile 1. Each check reads its hp, gold and dice.
    /// </summary>
    readonly PlayerAvatar avatar;
    readonly LevelController level;

    public WorldPropTests()
    {
        // Booting has to come before choosing a profile, and the 90 frames give the lobby time to
        // settle before any check starts.
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        level = avatar.GetComponent<LevelController>();
        EngineLoop.RunFrames(90, Frame);
    }

    /// <summary>The floor prefab spawned as DungeonManager.FloorAlloc does, with the player on it.</summary>
    FloorGenerator Floor(string name)
    {
        // The floor is placed at (0, 2000) so it does not overlap the lobby the avatar starts in.
        GameObject go = Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(0, 2000), Quaternion.identity);
        FloorGenerator floor = go.GetComponent<FloorGenerator>();
        // The prefab's name is used as both guid and name, so a second Floor call with the same
        // name makes a second floor with the same guid.
        floor.Connect(new FloorData { guid = name, name = name }, 7, 0, 0);
        NetworkServer.Spawn(go);
        // Generation only runs once the flag is set on a spawned object, so this has to come after
        // NetworkServer.Spawn. The single frame below lets it run before the floor is returned.
        floor.NetworkrequestGeneration = true;
        // Points the avatar's floor at this one, so the props on it count the avatar as present.
        avatar.NetworkcurrentFloorGuid = name;
        EngineLoop.RunFrame(Frame);
        return floor;
    }

    /// <summary>The player walks up to target, presses interact and waits.</summary>
    void Interact(Component target, int frames = 30)
    {
        // Interacts from half a unit below the target, then runs frames so the prop can answer.
        // Callers that click a dialog straight away pass a small frame count.
        InteractAt(avatar, target.transform.position + new Vector3(0, -0.5f));
        EngineLoop.RunFrames(frames, Frame);
    }

    /// <summary>
    /// Finds the button by its GameObject name and fires its onClick. This throws if no active
    /// object has that name.
    /// </summary>
    static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// The current text of the system message UI, which props use to report a refusal.
    /// </summary>
    static string Message => UIManager.Instance.GetElement<UI_SystemMessage>().Message;

    /// <summary>The spawned bullets made from the prefab of that name.</summary>
    static Bullet[] Bullets(string prefab) =>
        NetworkServer.spawned.Values.Select(id => id.GetComponent<Bullet>()).Where(b => b && b.name.StartsWith(prefab)).ToArray();

    /// <summary>A hit of the avatar's, as a weapon's swing lands it.</summary>
    EApplyDamageResult Hit(BreakableProp prop, float damage, EDamageElementalType element = EDamageElementalType.Physical)
    {
        // Built exactly as a weapon swing builds it: from the avatar, against its hostile layers,
        // as a normal direct attack. Only the element is changed afterwards.
        DamageInstance hit = DamageInstance.GetDamage(avatar, "BasicAttack", prop.transform.position, avatar.GetHostileFactionLayers(), damage, EDamageType.Normal, EDamageFromType.DirectAttack);
        hit.elementalType = element;
        return prop.ApplyDamage(hit);
    }

    [Fact]
    public void DiceAndHealthOrbHopThenFlyToThePlayerAndAreTakenOnce()
    {
        // The floor is needed only so the orb and dice have somewhere to land.
        Floor("Tower1_Battle2");
        avatar.SetHp(50);
        avatar.RequestCreateDice(2, 1f);
        GameObject orb = Object.Instantiate(Resources.Load<GameObject>("HPOrb"), avatar.transform.position + Vector3.right * 3, Quaternion.identity);
        orb.GetComponent<HPOrb>().target = avatar;
        orb.GetComponent<HPOrb>().amount = 15;
        orb.GetComponent<HPOrb>().AddPhysicalForce(Vector2.right * 5, 8);
        // Spawned with the avatar as owner. The 240 frames let the orb and the two dice hop, fly
        // in and be collected.
        NetworkServer.Spawn(orb, avatar.gameObject);
        EngineLoop.RunFrames(240, Frame);

        // Two dice were created and two counted, so each die gives one. The orb heals 50 to 65,
        // which is its amount of 15, and then it destroys itself.
        Assert.Equal(2, avatar.rerollDice);
        Assert.Equal(65, avatar.hp);
        Assert.False(orb);
        // Unity's fake-null makes destroyed dice falsy, so this passes only when every managed die
        // has been taken.
        Assert.DoesNotContain(Dice.managedDiceInstances, dice => dice);
    }

    [Fact]
    public void ExpOrbWakesNearThePlayerAndTheShopSellsThreeTimes()
    {
        // Setting the prefab to null turns off the level-up reward, so reaching level 2 leaves
        // nothing on the floor or the UI.
        level.levelUpSephiritePrefab = null; // a level's reward (its crystal and panel) is another test's
        EXPOrb orb = Floor("Tower1_Entrance").GetComponentInChildren<EXPOrb>();
        avatar.transform.position = orb.transform.position + Vector3.right * 3;
        EngineLoop.RunFrames(180, Frame);
        // The orb wakes when the avatar stands 3 units away, and raises the level from 1 to 2 with
        // 100 exp left over.
        Assert.Equal((2, 100), (level.currentLevel, level.exp));

        ExpShop shop = Floor("Tower1_Shop").GetComponentInChildren<ExpShop>();
        avatar.AddMoney(200);
        // Four tries with 200 gold. The result of 50 gold and 400 exp means three sales at 50 gold
        // and 100 exp each, and the fourth is refused.
        for (int i = 0; i < 4; i++)
        {
            Interact(shop.interactable, 2);
            Click("Yes");
            EngineLoop.RunFrames(120, Frame);
        }
        Assert.Equal((50, 400), (avatar.Money, level.exp));
    }

    [Fact]
    public void ALevelGainedOffersASephiritesRewards()
    {
        // two levels: the first's card is taken, the second's skipped (as a full bag must), and the panel shuts
        level.AddExp(LevelController.ExpTableByLevel[2]);
        // Per the comment above, that amount of exp gains two levels, which opens the reward panel
        // once for each.
        EngineLoop.RunFrame(Frame);
        Click("Reward0");
        EngineLoop.RunFrame(Frame);
        Click("Skip");
        EngineLoop.RunFrame(Frame);
        // Level 3 is the result of the two levels, and the inventory holds one item because only
        // the first card was taken.
        Assert.Equal((3, 1), (level.currentLevel, avatar.Inventory.inventoryMatrix.Count));
        Assert.False(UIManager.Instance.GetElement<UI_SephiriteRewardPanel>().IsOpened);
    }

    [Fact]
    public void HealingStationsServeOnceEach()
    {
        FloorGenerator shop = Floor("Tower1_Shop");
        HPDispenser heal = shop.GetComponentInChildren<HPDispenser>();
        // Used at full hp, the station does nothing and is not spent.
        Interact(heal.interactable);
        Assert.False(heal.used);
        avatar.SetHp(30);
        Interact(heal.interactable);
        // The third use leaves hp at 30, which shows the station serves only once.
        avatar.SetHp(30);
        Interact(heal.interactable);
        Assert.Equal(30, avatar.hp);
        // The map icon for the station is marked used along with the station.
        Assert.True(heal.used && UIManager.Instance.GetElement<UI_MapPanel>().icons[heal.transform].used);

        MaxHPDispenser max = shop.GetComponentInChildren<MaxHPDispenser>();
        Interact(max.interactable);
        Interact(max.interactable);
        // Hp went into this at 30, so the single use that counts raised max hp to 120 and hp to
        // 50, adding 20 to both. The second use did nothing.
        Assert.Equal((120f, 50f), (avatar.MaxHp, avatar.hp));
    }

    [Fact]
    public void InventoryOrbIsTakenOnceAndTheShopSellsASlotWhenItsSwitchIsOn()
    {
        GridInventory inventory = avatar.Inventory;
        InventoryOrb orb = Floor("RabbitTown_Home").GetComponentInChildren<InventoryOrb>();
        Interact(orb);
        Interact(orb);
        // Two interactions give 25 slots and hide the orb's image, so the orb works once.
        Assert.Equal(25, inventory.CurrentInventoryStorage);
        Assert.False(orb.orbImage.activeSelf);

        InventoryShop hidden = Floor("Tower1_Shop").GetComponentInChildren<InventoryShop>();
        // With the destiny switch off, the shop's object and its interactable are both turned off.
        Assert.False(hidden.shopObject.activeSelf || hidden.interactable.enabled);
        SwitchManager.SetDestinySwitch("InventoryShop", true);
        // A new shop floor is spawned after setting the switch, and the shop is read from that
        // floor.
        InventoryShop shop = Floor("Tower1_Shop").GetComponentInChildren<InventoryShop>();
        Interact(shop.interactable);
        Click("Yes");
        // With no gold, the purchase is refused with a message.
        Assert.Equal("Not enough gold.", Message);
        avatar.AddMoney(50);
        Interact(shop.interactable);
        Click("Yes");
        // At 50 gold the slot sells: 25 becomes 26 and the purse is empty.
        Assert.Equal((26, 0), (inventory.CurrentInventoryStorage, avatar.Money));
    }

    [Fact]
    public void BreakablesTakeHitsThrowTntAndDropCoins()
    {
        FloorGenerator floor = Floor("Tower1_Battle1");
        BreakableProp_TNTBox box = floor.GetComponentInChildren<BreakableProp_TNTBox>();
        // A hit of 20 lands but does not break the box. A second hit of 20 does.
        Assert.Equal(EApplyDamageResult.Success, Hit(box, 20));
        Assert.False(box.IsBroken);
        // With this trap damage value, every one of the ten TNT bullets deals 15 as trap damage,
        // as checked below.
        DungeonManager.Instance.hardModeEnvironment["TRAPDAMAGE"] = 50;
        Hit(box, 20);
        Bullet[] tnt = Bullets("TNT");
        Assert.Equal(10, tnt.Length);
        Assert.All(tnt, b => Assert.Equal((EDamageFromType.Trap, 15f), (b.fromType, b.damage)));
        // Placing the avatar at a bomb's target means bombs pass through it on the way. Its loss
        // must be a whole number of 15s and at least 15.
        avatar.transform.position = tnt[0].targetPosition;
        EngineLoop.RunFrames(70, Frame);
        Assert.False(box);
        Assert.True(avatar.hp <= 85 && (100 - avatar.hp) % 15 == 0, "the bombs flying through the avatar hurt it");
        avatar.hp = 100;

        BreakableProp barrel = floor.transform.Find("Barrel").GetComponent<BreakableProp>();
        avatar.transform.position = barrel.transform.position;
        Hit(barrel, 5);
        EngineLoop.RunFrames(300, Frame);
        // The barrel's coin count comes from its RandomID: Next(2, 5) gives 2, 3 or 4 coins, and
        // each coin is worth 10. Three coins, for example, give 30 gold.
        int coins = new System.Random(barrel.GetComponent<CreateGoldOnBreak>().RandomID).Next(2, 5);
        Assert.Equal(coins * 10, avatar.Money);
    }

    [Fact]
    public void ACoinGivesMoreGoldToAHolderOfTheGoldDropCharm()
    {
        // Puts item 1116 in the bag and runs two frames so its effect applies before the coin
        // spawns.
        avatar.Inventory.AddItemsWithGenerateInstanceID(1116, new[] { new ItemMetadata(-1, 1116, 1) });
        EngineLoop.RunFrames(2, Frame);
        GameObject coin = Object.Instantiate(Resources.Load<GameObject>("Money"), avatar.transform.position + Vector3.right, Quaternion.identity);
        NetworkServer.Spawn(coin);
        EngineLoop.RunFrames(120, Frame);
        // With that item held, the one coin collected gives 12 gold.
        Assert.Equal(12, avatar.Money);
    }

    [Fact]
    public void ElementalBarrierBreaksOnlyToItsElement()
    {
        BreakableProp_ElementalBarrier barrier = Floor("Tower1_Battle1").GetComponentInChildren<BreakableProp_ElementalBarrier>();
        // The barrier's element is worked out the same way, from its RandomID, over the four
        // elements 0 to 3.
        EDamageElementalType element = (EDamageElementalType)new System.Random(barrier.RandomID).Next(0, 4);
        Assert.Equal(element, barrier.elementalType);
        // The wrong element is the next one mod 4, so element 3 is tested with 0. A hit of 100 of
        // the wrong element fails.
        Assert.Equal(EApplyDamageResult.Fail, Hit(barrier, 100, (EDamageElementalType)(((int)element + 1) % 4)));
        Assert.Equal(EApplyDamageResult.Success, Hit(barrier, 100, element));
        Assert.True(barrier.IsBroken);
    }

    [Fact]
    public void HouseIsRepairedByWoodThenHitsWithItsWeaponAndTheTownRebuilds()
    {
        // The damaged house is on the lobby floor the avatar is already on, so no floor is spawned
        // here.
        BreakableProp_DamagedPlayerHouse house = FloorGenerator.FloorGenerators.Find(f => f.guid == avatar.currentFloorGuid).GetComponentInChildren<BreakableProp_DamagedPlayerHouse>();
        // Before any wood has been delivered the house is immune, and it is still immune at step
        // 2.
        Assert.Equal(EApplyDamageResult.Fail_Absolute, Hit(house, 5));
        SaveManager.CurrentRun.SetInt("WOOD_DELIVERY_COUNT", 2);
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(2, house.currentStep);
        Assert.Equal(EApplyDamageResult.Fail_Absolute, Hit(house, 5));

        // Only hits taken after a weapon is equipped move the house from step 2 to step 3, and
        // then on to its switches.
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(true, 0);
        Hit(house, 12);
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(3, house.currentStep);
        Hit(house, 12);
        // The last hit sets both switches at once. The house is gone 40 frames later.
        Assert.True(SwitchManager.GetSwitch("Attack_PlayerHouse") && SwitchManager.GetSwitch("RebuildDone"));
        EngineLoop.RunFrames(40, Frame);
        Assert.False(house);

        // At rebuild level 5, a newly spawned square shows the built house sprite.
        DungeonManager.Instance.dungeonEnvironment["TownRebuildLevel"] = 5;
        PropInRebuilding prop = Floor("RabbitTown_Square").GetComponentInChildren<PropInRebuilding>();
        Assert.Equal("House_Built", prop.targetSpriteRenderer.sprite.name);
    }

    [Fact]
    public void AnvilOffersTheHeldWeaponsEnhancementsAndIsSpentByOne()
    {
        Anvil anvil = Floor("Tower1_Shop").GetComponentInChildren<Anvil>();
        UI_WeaponEnhancementPanel panel = UIManager.Instance.GetElement<UI_WeaponEnhancementPanel>();
        // With no weapon held, the anvil does not open its panel.
        Interact(anvil);
        Assert.False(panel.IsOpened);

        WeaponControllerSimple weapons = avatar.GetComponent<WeaponControllerSimple>();
        weapons.EquipWeapon(true, 1);
        Interact(anvil);
        Assert.True(panel.IsOpened);
        // The list holds exactly enhancements 9 and 10 for weapon 1.
        Assert.Equal(new[] { 9, 10 }, anvil.localWeaponList.Select(e => e.enhanced.id).OrderBy(id => id));
        avatar.AddDice(1);
        // The reroll spends the one die just added and keeps the list at two entries.
        panel.Reroll();
        EngineLoop.RunFrame(Frame);
        Assert.Equal((0, 2), (avatar.rerollDice, anvil.localWeaponList.Count));

        // Clicking the heavy choice makes entity 9 the current weapon, with a new basic attack.
        // The anvil is then spent and opens no more.
        Click("ShortSword_Heavy");
        EngineLoop.RunFrame(Frame);
        Assert.Equal(9, weapons.currentWeapon.entityId);
        Assert.Equal("HeavySlash", weapons.currentWeapon.GetBasicAttack(0).projectilePrefab.name);
        Assert.True(anvil.enhanced && !panel.IsOpened);
        Interact(anvil);
        Assert.False(panel.IsOpened);
    }

    /// <summary>A lamp at a door, which a paid gate switches on.</summary>
    class Lamp : MonoBehaviour, IPower
    {
        public bool on;
        public void SetPowerByLever(bool value) => on = value;
    }

    [Fact]
    public void GateOpensOnlyForItsPriceAndLightsItsDoor()
    {
        CostChoiceGate gate = Floor("Tower1_Entrance").GetComponentInChildren<CostChoiceGate>();
        Lamp lamp = gate.goldDoorInteractable.gameObject.AddComponent<Lamp>();
        // The sapphire door refuses. The gold door refuses at 40 gold and nothing is paid or lit.
        Interact(gate.sapphireDoorInteractable);
        Click("Yes");
        Assert.Equal("Not enough sapphire.", Message);
        avatar.AddMoney(40);
        Interact(gate.goldDoorInteractable);
        Click("Yes");
        Assert.Equal("Not enough gold.", Message);
        Assert.False(gate.isPaid || lamp.on);

        avatar.AddMoney(20);
        Interact(gate.goldDoorInteractable);
        Click("Yes");
        // At 60 gold it opens, lights the lamp and leaves 10, so the price is 50. Paying closes
        // the sapphire door.
        Assert.True(gate.isPaid && lamp.on);
        Assert.Equal(10, avatar.Money);
        Assert.False(gate.sapphireDoorInteractable.IsInteractable(avatar.gameObject));
    }

    [Fact]
    public void MysticPotBrewsANewItemFromTheChosenCharmAndIsSpent()
    {
        MysticPot pot = Floor("Tower1_Entrance").GetComponentInChildren<MysticPot>();
        UI_MysticPotPanel panel = UIManager.Instance.GetElement<UI_MysticPotPanel>();
        // With no charm, the pot refuses with a message and keeps its panel closed.
        Interact(pot.interactable);
        Assert.Equal("You have no charm to put in the pot.", Message);
        Assert.False(panel.IsOpened);

        // Item 1001 is placed at slot 5. Interacting then opens both panels and saves the tutorial
        // flag.
        avatar.Inventory.AddItemsWithGenerateInstanceID(5, new[] { new ItemMetadata(-1, 1001, 1) });
        Interact(pot.interactable);
        UI_CharacterStatusPanel status = UIManager.Instance.GetElement<UI_CharacterStatusPanel>();
        Assert.True(panel.IsOpened && status.IsOpened && SaveManager.Current.GetBool("MysticPotTutorialEnd", false));
        Click("Flame Sword");
        Assert.Equal(EItemRarity.Uncommon, panel.targetRarity);
        Click("Mix");
        // Mixing replaces 1001 with 1002, the only item left. The pot is spent afterwards.
        Assert.Equal(new[] { 1002 }, avatar.Inventory.inventoryMatrix.Values.Select(item => item.EntityID));
        Assert.False(pot.interactable.IsInteractable(avatar.gameObject));
    }

    [Fact]
    public void FireTrapFiresTrapBulletsOutOfPeaceAndTheFlameSparesItsOwnerTillItGoesOut()
    {
        FireTrap trap = Floor("Tower1_Battle1").GetComponentInChildren<FireTrap>();
        // Within 150 frames the trap fires exactly one bullet. That bullet is trap damage and may
        // hit even though it has no owner.
        EngineLoop.RunFrames(150, Frame);
        Bullet[] fired = Bullets("TrapFire");
        Assert.Single(fired);
        Assert.True(fired[0].canAttackEvenIfOwnerIsNull && fired[0].fromType == EDamageFromType.Trap);
        // The bullet aims at the trap's position plus firePoint plus fireDirection.
        Assert.Equal(trap.transform.position + trap.firePoint + trap.fireDirection, (Vector3)fired[0].targetPosition);
        // Standing one fireDirection past the bullet costs 20 hp.
        avatar.transform.position = fired[0].transform.position + trap.fireDirection;
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(80, avatar.hp);
        avatar.hp = 100;
        CombatManager.Instance.PeaceMode = true;
        EngineLoop.RunFrames(200, Frame);
        // In peace mode no new bullets are fired over 200 frames. Only the first may remain.
        Assert.DoesNotContain(Bullets("TrapFire"), bullet => bullet != fired[0]);

        SimpleFlame flame = Object.Instantiate(Resources.Load<GameObject>("SimpleFlame"), avatar.transform.position, Quaternion.identity).GetComponent<SimpleFlame>();
        // A flame owned by the avatar leaves it at 100 hp after 120 frames, and is destroyed
        // within 70 more.
        flame.TurnOnAttack(avatar, 10);
        EngineLoop.RunFrames(120, Frame);
        Assert.Equal(100, avatar.hp);
        EngineLoop.RunFrames(70, Frame);
        Assert.False(flame);
    }

    static Sephirite[] Sephirites() =>
        NetworkServer.spawned.Values.Select(id => id.GetComponent<Sephirite>()).Where(s => s).ToArray();

    [Fact]
    public void IronMaidenTakesAThirdOfTheHpForACharmSephiriteOnce()
    {
        IronMaiden maiden = Floor("Tower1_Shop").GetComponentInChildren<IronMaiden>();
        // The 70 frames run before any interaction, so the maiden is ready when it is used.
        EngineLoop.RunFrames(70, Frame);
        avatar.SetHp(30);
        Interact(maiden.interactable);
        // At 30 hp it refuses with a message.
        Assert.Equal("You do not have enough HP.", Message);

        avatar.SetHp(100);
        Interact(maiden.interactable, 150);
        Sephirite reward = Sephirites().Single();
        // At 100 hp it takes a third, leaving 67, and spawns one charm sephirite. The sephirite's
        // randomID is the sum of the two RandomIDs and it belongs to the avatar's connection.
        Assert.Equal(("Sephirite_Charm(Clone)", maiden.RandomID + avatar.RandomID), (reward.name, reward.randomID));
        Assert.Equal((67f, avatar.connectionToClient), (avatar.hp, reward.connectionToClient));
        // The use is counted in the save, and the maiden cannot be used again.
        Assert.Equal(1, SaveManager.Current.GetInt("Used_IronMaiden", 0));
        Assert.False(maiden.interactable.IsInteractable(avatar.gameObject));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void IronMaidenRefusesWhileItsBatIsInBattleOrDead(bool dead)
    {
        IronMaiden maiden = Floor("Tower1_Shop").GetComponentInChildren<IronMaiden>();
        EngineLoop.RunFrames(70, Frame);
        Unit_VampireBat bat = maiden.ownerVampireBat;
        if (dead)
        {
            // A trap hit of 9999 with no source and layer mask -1 kills the bat.
            bat.ApplyDamage(DamageInstance.GetDamage(null, "Trap", bat.transform.position, -1, 9999, EDamageType.Normal, EDamageFromType.Trap));
        }
        else
        {
            bat.StartBattle();
        }
        EngineLoop.RunFrames(70, Frame);
        Interact(maiden.interactable, 150);
        Assert.Equal(100, avatar.hp);
        Assert.Empty(Sephirites());
        // In both cases hp and the reward are unchanged. A bat in battle keeps the maiden usable
        // and shows the keeper message. A dead bat disables it with no message.
        Assert.Equal(!dead, maiden.interactable.IsInteractable(avatar.gameObject));
        Assert.Equal(!dead, Message == "The iron maiden's keeper is not here.");
    }

    [Fact]
    public void MagicFountainGivesGoldExpDiceDemonsOrNothingASecondAfterADrink()
    {
        // Indexed by rewardType 0 to 4, both for the log line and for the system message.
        string[] texts = { "Nothing happens.", "The fountain gives every player 100 gold.", "The fountain gives every player 200 EXP.",
            "The fountain gives every player 2 dice.", "Demons rise from the fountain!" };
        HashSet<int> seen = new HashSet<int>();
        level.levelUpSephiritePrefab = null;
        // Keeps spawning new fountains, up to 60, until all five reward types have been seen.
        for (int i = 0; i < 60 && seen.Count < 5; i++)
        {
            FloorGenerator floor = Floor("Tower1_Entrance");
            MagicFountain fountain = floor.GetComponentInChildren<MagicFountain>();
            (int, int, int) before = (avatar.Money, level.exp, avatar.rerollDice);
            Interact(fountain.interactable, 50);
            // 50 frames after a drink the fountain is in phase 1, nothing has been given yet and
            // it cannot be used again.
            Assert.Equal((1, before), (fountain.rewardWaitPhase, (avatar.Money, level.exp, avatar.rerollDice)));
            Assert.False(fountain.interactable.IsInteractable(avatar.gameObject));

            EngineLoop.RunFrames(15, Frame);
            int reward = fountain.rewardType;
            // 15 frames later it is in phase 2 and only the rolled reward has been applied. For
            // example, reward 2 adds 200 exp and leaves gold and dice unchanged.
            Assert.Equal((2, before.Item1 + (reward == 1 ? 100 : 0), before.Item2 + (reward == 2 ? 200 : 0), before.Item3 + (reward == 3 ? 2 : 0)),
                (fountain.rewardWaitPhase, avatar.Money, level.exp, avatar.rerollDice));
            Assert.Equal(reward == 4, fountain.enemySpawner.playerPrevent);
            Assert.Equal(texts[reward], GameLogWriter.Instance.lines.Last().Key);
            // Reward 0 is logged but shows no system message. Only rewards 1 to 3 flash the
            // screen.
            Assert.Equal(reward != 0, Message == texts[reward]);
            Assert.Equal(reward is 1 or 2 or 3, UIManager.Instance.GetElement<UI_FlashScreen>().CurrentColor.a > 0);
            seen.Add(reward);
            // The floor is destroyed and the 60 frames let it clear before the next fountain is
            // spawned.
            NetworkServer.Destroy(floor.gameObject);
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.Equal(5, seen.Count);
    }
}
