/*
 * Drives whole battle floors and single enemies through the running engine to check spawning,
 * fighting, rewards and death. xUnit builds a new instance for each test, so every test starts
 * from a freshly booted program, with profile 1's avatar after 90 frames. A test places a floor
 * prefab through Floor, moves the avatar into it and advances time, then asserts on zones,
 * spawners and UI. Enemies lists the live monsters, Kill strikes one for 9999, and FightUntil
 * repeats kills each second until a condition holds. Projectiles, dice and rewards are found by
 * scanning Mirror's NetworkServer.spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>
/// The spawners, arenas and battle props on the floors of the table; the enemies of Units/ finding, warning and hurting the avatar through their own
/// attacks (their clips' events included), and dying. A kill is a hit applied as a weapon's would.
/// </summary>
public class BattleTests : EngineTest
{
    /// <summary>
    /// The local player's avatar, chosen in the constructor; tests move it, strike with it and read
    /// its battle state.
    /// </summary>
    readonly PlayerAvatar avatar;

    /// <summary>
    /// Boots, picks profile 1 and runs 90 frames before any test body runs, so each test starts
    /// with an avatar already in play.
    /// </summary>
    public BattleTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
    }

    /// <summary>The floor prefab spawned and generated as DungeonManager.FloorAlloc does, for a Tower1 node.</summary>
    static FloorGenerator Floor(string name, EFloorMainEventType mainEvent = EFloorMainEventType.Unknown, string disturbance = "")
    {
        // Loaded from Resources under Floors/ by prefab name and placed at (0, 2000).
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Floors/" + name), new Vector3(0, 2000), Quaternion.identity);
        FloorGenerator floor = go.GetComponent<FloorGenerator>();
        // The FloorData reuses the prefab name as both guid and name and always sets the stage to
        // Tower1; mainEvent and disturbance pass straight through, so a test can choose the reward
        // event or a disturbance such as DYNAMITE.
        floor.Connect(new FloorData { guid = name, name = name, stageName = "Tower1", mainEventType = mainEvent, disturbance = disturbance }, 7, 0, 0);
        NetworkServer.Spawn(go);
        // Generation is requested only after the floor is spawned on the server; tests that look
        // for generated rewards or props run at least 0.1 seconds first.
        floor.NetworkrequestGeneration = true;
        return floor;
    }


    /// <summary>
    /// Counts only units of the Monster faction that carry UnitAI_NewBasic, so the avatar and units
    /// of other factions are left out; ToArray takes a snapshot at call time.
    /// </summary>
    static UnitAvatar[] Enemies() => CombatManager.Instance.AllCreatures.Where(u => u.faction == "Monster" && u.GetComponent<UnitAI_NewBasic>()).ToArray();

    /// <summary>
    /// A 9999-damage strike from the avatar; PlainKindsTakeTheAvatarAsTargetAndDie asserts IsDead
    /// right after it, so the tests expect it to kill at once.
    /// </summary>
    void Kill(UnitAvatar unit) => Strike(avatar, unit, 9999);

    /// <summary>Kills every enemy there is, again as new ones come, until done says the battle is over.</summary>
    void FightUntil(Func<bool> done)
    {
        // At most 40 rounds, each killing every enemy present and then running one second so that
        // later phases can spawn; the final assert fails the test if done never became true.
        for (int i = 0; i < 40 && !done(); i++)
        {
            // Enemies() is queried again each round, so units from a new phase are caught too.
            Array.ForEach(Enemies(), Kill);
            Run(1f);
        }
        Assert.True(done());
    }

    /// <summary>
    /// With rewardChance 1 the cleared zone leaves exactly one DiceSpawner among the floor's
    /// network objects; with 0 it leaves none.
    /// </summary>
    [Theory]
    [InlineData(1f, 1)]
    [InlineData(0f, 0)]
    public void ZoneAmbushSpawnsPhaseByPhaseAndClearsIntoStairsAndReward(float rewardChance, int rewards)
    {
        FloorGenerator floor = Floor("Tower1_Battle1");
        BattleZone zone = floor.GetComponentInChildren<BattleZone>();
        zone.rewardChance = rewardChance;
        // Nothing spawns while the avatar is still outside the zone.
        Run(1f);
        Assert.Empty(Enemies());

        // Standing on the zone's centre starts the battle: the spawner spawns, the avatar enters
        // battle and the battle alert opens.
        avatar.transform.position = zone.transform.position;
        Run(1f);
        Assert.True(zone.spawner.isSpawned && avatar.IsInBattle);
        Assert.True(UIManager.Instance.GetElement<UI_BattleAlert>().IsOpened);
        UnitAvatar[] first = Enemies();
        Assert.NotEmpty(first);

        // The first phase (FEWREMAINING) lets the next come with one of its units still standing.
        Array.ForEach(first.Skip(1).ToArray(), Kill);
        // first.Skip(1) leaves first[0] standing, so a unit that is not in the first list must
        // show up within 1.5 seconds.
        Run(1.5f);
        Assert.Contains(Enemies(), unit => !first.Contains(unit));

        // FightUntil clears the remaining phases; clearing must also show the stairs, complete the
        // floor's objective and end the avatar's battle.
        FightUntil(() => zone.spawner.isCleared);
        Run(0.5f);
        Assert.True(zone.stairAfterClear.gameObject.activeSelf && floor.isQuestObjectiveCompleted && !avatar.IsInBattle);
        // The `o &&` test skips destroyed entries, since a destroyed Unity object converts to
        // false.
        Assert.Equal(rewards, floor.floorRelatedNetworkObjects.Count(o => o && o.GetComponent<DiceSpawner>()));
    }

    /// <summary>
    /// Trace of the loop: blows 1 and 2 fail with the box closed; blow 3 fails and opens the box
    /// with the tutorial text; blow 4 fails with the box still open; the fifth blow succeeds and
    /// takes exactly 5 HP.
    /// </summary>
    [Fact]
    public void AMonsterTakesNoBlowWhileItsShieldOfReasonHoldsAndTheThirdOpensItsTutorialPage()
    {
        avatar.SetSafeMode(false);
        avatar.transform.position = Floor("Tower1_Battle1").GetComponentInChildren<BattleZone>().transform.position;
        Run(1f);
        UnitAvatar unit = Enemies().First();
        float hp = unit.hp;
        UI_MessageBoxHolder box = UIManager.Instance.GetElement<UI_MessageBoxHolder>();
        // Each blow is a fresh 5-damage normal direct attack from the avatar at the unit's
        // position, limited to the avatar's hostile layers.
        EApplyDamageResult Blow() => unit.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", unit.transform.position, avatar.GetHostileFactionLayers(), 5, EDamageType.Normal, EDamageFromType.DirectAttack));
        for (int i = 1; i <= 4; i++)
        {
            Assert.Equal(EApplyDamageResult.Fail, Blow());
            Assert.Equal(i >= 3, box.IsOpened);
            if (i == 3) Assert.Equal("Reason shields a unit from your first blows; the fourth breaks the shield.", box.content.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        }
        Assert.Equal(hp, unit.hp);
        Assert.Equal(EApplyDamageResult.Success, Blow());
        Assert.Equal(hp - 5, unit.hp);
    }

    /// <summary>
    /// On a DYNAMITE floor, an enemy killed with the avatar standing on it hits the avatar exactly
    /// once with damage whose id is Dynamite; the rest of the zone is then fought to its end.
    /// </summary>
    [Fact]
    public void DynamiteBattleFightsToItsEndItsEnemiesBlowingUpOnDeath()
    {
        FloorGenerator floor = Floor("Library_HardBattle1", disturbance: "DYNAMITE");
        BattleZone zone = floor.GetComponentInChildren<BattleZone>();
        avatar.transform.position = zone.transform.position;
        Run(1f);
        UnitAvatar first = Enemies().First();
        int blasts = 0;
        // Only hits with id Dynamite are counted, so any other damage in that half second is
        // ignored.
        avatar.OnDamagedServerside += hit => blasts += hit.id == "Dynamite" ? 1 : 0;
        avatar.transform.position = first.transform.position;
        Kill(first);
        Run(0.5f);
        Assert.Equal(1, blasts);

        // Full HP, and a spot 4 right and 3 up of the zone centre, before the rest of the fight.
        avatar.HealPercent(100, true);
        avatar.transform.position = zone.transform.position + new Vector3(4, 3);
        FightUntil(() => zone.spawner.isCleared);
        Run(0.5f);
        Assert.True(zone.stairAfterClear.gameObject.activeSelf && !avatar.IsInBattle);
    }

    /// <summary>
    /// Standing 4 left and 3 below the zone centre for 10.5 seconds, the avatar must take exactly
    /// one trap blast, and a rectangle warning of one of the two sizes must exist.
    /// </summary>
    [Fact]
    public void TrapsBlastTheirRectanglesWhileTheZoneFights()
    {
        BattleZone zone = Floor("Tower1_Battle1").GetComponentInChildren<BattleZone>();
        avatar.transform.position = zone.transform.position + new Vector3(-4, -3);
        int blasts = 0;
        // Only hits named WideAreaExplosion that deal exactly 10 damage are counted.
        avatar.OnDamagedServerside += hit => blasts += hit.id == "WideAreaExplosion" && hit.damage == 10 ? 1 : 0;
        Run(10.5f);
        Assert.Equal(1, blasts);
        // A first-pattern strip (3 by 8) or, one draw in four, a second-pattern band (10 by 2).
        Assert.Contains(UIManager.Instance.GetComponentsInChildren<UI_AOEWarning_Rectangle>(true), w => w.size == new Vector2(3, 8) || w.size == new Vector2(10, 2));
    }

    /// <summary>
    /// The ambush EnemySpawner holds the player once entered (playerPrevent) and, once used, drops
    /// one Sephirite; the gate spawner's battle, started by hand, puts up a single enemy within 2
    /// seconds and raises OnClear when fought out.
    /// </summary>
    [Fact]
    public void AmbushSpawnerAndGateSpawnerClearTheirPhasesTheAmbushDroppingSephirite()
    {
        FloorGenerator floor = Floor("Tower1_HardBattle1");
        EnemySpawner ambush = floor.GetComponentInChildren<EnemySpawner>();
        avatar.transform.position = ambush.transform.position;
        Run(1f);
        Assert.True(ambush.playerPrevent);
        FightUntil(() => ambush.isMapElementUsed);
        Run(1f);
        // Single fails unless exactly one spawned object carries a Sephirite.
        Sephirite reward = NetworkServer.spawned.Values.Select(i => i.GetComponent<Sephirite>()).Single(s => s);
        // The reward belongs to the avatar's client connection.
        Assert.Equal(avatar.connectionToClient, reward.connectionToClient);

        CommonEnemySpawner gate = floor.GetComponentInChildren<CommonEnemySpawner>();
        bool cleared = false;
        gate.OnClear += () => cleared = true;
        // The gate's battle is started directly, not by walking into it.
        gate.ServerBattleBegin();
        Run(2f);
        Assert.Single(Enemies());
        FightUntil(() => cleared);
    }

    /// <summary>
    /// With RedMerchant set to 1 in the dungeon environment, the shop spawner places no character
    /// but an EmptyMat child; without it, Merchant_Duck stands exactly on the spawner.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MerchantStandsWhereItsSpawnerIsUnlessTheRedMerchantCame(bool redMerchant)
    {
        if (redMerchant)
        {
            // Set before Floor is called, so the floor exists only after the entry is in place.
            DungeonManager.Instance.dungeonEnvironment["RedMerchant"] = 1;
        }
        SocialAvatarSpawer spawner = Floor("Tower1_Shop").GetComponentInChildren<SocialAvatarSpawer>();
        Run(0.5f);
        // SpawnedCharacter is compared as a bool, so a character must exist exactly when there is
        // no red merchant.
        Assert.Equal(!redMerchant, spawner.SpawnedCharacter);
        Assert.Equal(redMerchant, spawner.GetComponent<MerchantSpawner>().emptyMatSpawned && spawner.transform.Find("EmptyMat(Clone)") != null);
        if (!redMerchant)
        {
            Assert.Equal(spawner.transform.position, spawner.SpawnedCharacter.transform.position);
            Assert.Equal("Merchant_Duck", spawner.SpawnedCharacter.socialID);
        }
    }

    [Fact]
    public void RewardRoomsPlaceTheirPropsAndTheTravelerStands()
    {
        // With the EXP main event, an EXPChest must stand exactly on the NodeBasedRewardSpawner,
        // the door room must hold a prop drawn from its seed, and the social spawner must place
        // Traveler_Cat.
        FloorGenerator floor = Floor("Tower1_Battle2", EFloorMainEventType.EXP);
        Run(0.1f);
        Vector3 room = floor.GetComponentInChildren<NodeBasedRewardSpawner>().transform.position;
        Assert.Contains(floor.floorRelatedNetworkObjects, o => o.name == "EXPChest(Clone)" && o.transform.position == room);
        // the door room's prop is drawn from the floor's seed
        DoorChoiceRoomRewardSpawner doorRoom = floor.GetComponentInChildren<DoorChoiceRoomRewardSpawner>();
        string[] props = { "EXPChest(Clone)", "AltarOfEnchant_Dual(Clone)", "SephiriteSpawner-StoneTablet(Clone)", "MaxHPDispenser(Clone)" };
        // The expected prop comes from System.Random seeded with the door room's RandomID, with
        // Next(0, 4) indexing the four names in this order; a draw of 2, for example, expects
        // SephiriteSpawner-StoneTablet(Clone).
        string drawn = props[new System.Random(doorRoom.RandomID).Next(0, 4)];
        // Single also fails if a second object with that name stands at the door room's position.
        Assert.Single(NetworkServer.spawned.Values, i => i.transform.position == doorRoom.transform.position && i.name == drawn);
        Assert.Equal("Traveler_Cat", floor.GetComponentInChildren<SocialAvatarSpawer>().SpawnedCharacter.socialID);
    }

    [Theory]
    [InlineData("Library_Battle1")]
    [InlineData("Library_HardBattle1")]
    [InlineData("DeepCave_HardBattle1")]
    public void TheSideStagesBattleFloorsPlaceTheirEventsReward(string name)
    {
        // The same EXPChest placement must hold on the Library and DeepCave battle floors,
        // although Floor still passes Tower1 as their stage name.
        FloorGenerator floor = Floor(name, EFloorMainEventType.EXP);
        Run(0.1f);
        Vector3 room = floor.GetComponentInChildren<NodeBasedRewardSpawner>().transform.position;
        Assert.Contains(floor.floorRelatedNetworkObjects, o => o.name == "EXPChest(Clone)" && o.transform.position == room);
    }

    [Fact]
    public void TheLibrarysMiracleNodeOffersItsMiracles()
    {
        FloorGenerator floor = Floor("Library_Battle1", EFloorMainEventType.Miracle);
        Run(0.1f);
        // The Miracle event on Library_Battle1 must yield exactly three MiracleOrb children.
        Assert.Equal(3, floor.GetComponentsInChildren<MiracleOrb>().Length);
    }

    [Fact]
    public void DiceSpawnerGivesEachPlayerTheirDiceOnceAndTheHiveBreaks()
    {
        // The dispenser is spawned at the avatar's feet, and interacting with it twice must leave
        // exactly two Dice on the server, all aimed at the avatar.
        GameObject dispenser = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prop/DiceSpawner"), avatar.transform.position, Quaternion.identity);
        NetworkServer.Spawn(dispenser);
        Interactable interactable = dispenser.GetComponent<Interactable>();
        interactable.Interactive(avatar.gameObject);
        interactable.Interactive(avatar.gameObject);
        Dice[] dice = NetworkServer.spawned.Values.Select(i => i.GetComponent<Dice>()).Where(d => d).ToArray();
        Assert.Equal(2, dice.Length);
        Assert.All(dice, d => Assert.Equal(avatar, d.target));

        MushroomHive hive = Floor("Tower1_Battle1").GetComponentInChildren<MushroomHive>();
        Run(0.1f);
        // The hive is broken through its BreakableProp with 99 damage and a layer mask of -1,
        // which has every bit set.
        hive.GetComponent<BreakableProp>().ApplyDamage(DamageInstance.GetDamage(avatar, "Test", hive.transform.position, -1, 99, EDamageType.Normal, EDamageFromType.DirectAttack));
        Run(0.1f);
        // Breaking it must put each mushroom in BROKEN and hide each shadow.
        Assert.All(hive.mushrooms, m => Assert.Equal("BROKEN", m.CurrentStateName));
        Assert.All(hive.shadows, s => Assert.False(s.activeSelf));
    }

    /// <summary>
    /// Each kind spawns 4 units right of the avatar; frames run until it has hit the avatar twice
    /// or 1800 frames pass. The warns flag says whether any AOE warning UI must exist, and it is
    /// false for three kinds. The unit is then killed, and after 4 seconds it must be dead and must
    /// have fired no new projectiles.
    /// </summary>
    [Theory]
    [InlineData("Soldier", true)]
    [InlineData("FanaticSuicider", true)]
    [InlineData("LizardAxeman", true)]
    [InlineData("LizardSkeleton", true)]
    [InlineData("MouseFanatic", true)]
    [InlineData("GolemCow", true)]
    [InlineData("LibraryLivingStatue", true)]
    [InlineData("Striker", false)]
    [InlineData("KnightDemon", true)]
    [InlineData("OinkWarrior", true)]
    [InlineData("CatThief", true)]
    [InlineData("FanaticDemonSoldier", true)]
    [InlineData("FanaticTongueDemon", true)]
    [InlineData("LibraryGhostMelee", true)]
    [InlineData("Grenadier", true)]
    [InlineData("HandBomber", true)]
    [InlineData("LibraryDrone", true)]
    [InlineData("LibraryGhostLaser", true)]
    [InlineData("LibraryMissileGolem", true)]
    [InlineData("DuckMerchant", true)]
    [InlineData("SoulWeaponArcher", true)]
    [InlineData("SkelFlower", true)]
    [InlineData("HedgehogMercenary", true)]
    [InlineData("Howitzer", true)]
    [InlineData("CapybaraFanatic", false)]
    [InlineData("OinkTotem", true)]
    [InlineData("BoneDemon", true)]
    [InlineData("TurtlePotion", false)]
    [InlineData("MageDemon", true)]
    [InlineData("Tentacle", true)]
    [InlineData("DemonBook", true)]
    [InlineData("CatAssassin", true)]
    [InlineData("BabaMerchantHard", true)]
    [InlineData("HugeSkeleton", true)]
    public void EnemyFindsWarnsAndStrikesAtTheAvatarAgainThenDiesAndStops(string kind, bool warns)
    {
        UnitAvatar unit = UnitDatabase.GetSpawnEntity(kind).Spawn(0, avatar.transform.position + new Vector3(4, 0), null);
        NetworkServer.Spawn(unit.gameObject);
        int hits = 0;
        // Only damage whose origin is this unit is counted.
        avatar.OnDamagedServerside += hit => hits += hit.origin == unit ? 1 : 0;
        // The loop stops once two hits have landed; the upper bound of 99 leaves room for extra
        // hits that land in the same frame.
        for (int frame = 0; frame < 1800 && hits < 2; frame++)
        {
            EngineLoop.RunFrame(Frame);
        }

        Assert.Equal(avatar, unit.GetComponent<UnitAI_NewBasic>().CurrentTarget);
        Assert.Equal(warns, UIManager.Instance.GetComponentsInChildren<UI_AOEWarning>(true).Any());
        Assert.InRange(hits, 2, 99);

        Kill(unit);
        // Projectiles the unit owns at the moment it is killed are recorded, so any found later
        // that are not in this list are attacks made after death.
        ProjectileBase[] before = Attacks(unit).ToArray();
        Run(4f);
        Assert.True(unit.IsDead);
        Assert.DoesNotContain(Attacks(unit), p => !before.Contains(p));
    }

    /// <summary>
    /// Waits up to 1800 frames for the demon's attack move to start, then kills it in the middle of
    /// that move; the avatar's HP must not change over the next 3 seconds.
    /// </summary>
    [Fact]
    public void TheTongueDemonKilledMidSpinStopsStriking()
    {
        Unit_FanaticTongueDemon demon = (Unit_FanaticTongueDemon)UnitDatabase.GetSpawnEntity("FanaticTongueDemon").Spawn(0, avatar.transform.position + new Vector3(4, 0), null);
        NetworkServer.Spawn(demon.gameObject);
        for (int frame = 0; frame < 1800 && !demon.IsTurnOnAttackMove; frame++)
        {
            EngineLoop.RunFrame(Frame);
        }
        Kill(demon);
        // HP is read after the kill, so damage taken before it is not counted.
        float hp = avatar.hp;
        Run(3f);
        Assert.Equal(hp, avatar.hp);
    }

    /// <summary>
    /// These kinds are checked only for targeting, aiming and dying: after 2 seconds the AI must
    /// target the avatar and aim at its position.
    /// </summary>
    [Theory]
    [InlineData("Slime")]
    [InlineData("Rogue")]
    [InlineData("StrikerShield")]
    [InlineData("Scarecrow")]
    public void PlainKindsTakeTheAvatarAsTargetAndDie(string kind)
    {
        UnitAvatar unit = UnitDatabase.GetSpawnEntity(kind).Spawn(0, avatar.transform.position + new Vector3(4, 0), null);
        NetworkServer.Spawn(unit.gameObject);
        Run(2f);
        Assert.Equal(avatar, unit.GetComponent<UnitAI_NewBasic>().CurrentTarget);
        // The cast to Vector2 drops z, so only x and y are compared.
        Assert.Equal((Vector2)avatar.transform.position, unit.AimedPosition);
        Kill(unit);
        Assert.True(unit.IsDead);
    }

    /// <summary>
    /// Projectiles on the server owned by the unit; the `p &amp;&amp;` check skips objects without
    /// a ProjectileBase.
    /// </summary>
    static IEnumerable<ProjectileBase> Attacks(UnitAvatar unit) =>
        NetworkServer.spawned.Values.Select(i => i.GetComponent<ProjectileBase>()).Where(p => p && p.owner == unit);

    /// <summary>
    /// Two avatars entering together must face the first phase once, so the enemy count must equal
    /// that phase's total spawn count and not twice it.
    /// </summary>
    [Fact]
    public void TwoPlayersWalkingIntoTheAmbushTogetherMeetItsFirstPhaseOnlyOnce()
    {
        // A second client joins the host's session and asks for its player, as Mirror's add-player does.
        NetworkConnectionToClient guest = new NetworkConnectionToClient(1);
        // Registered in NetworkServer.connections before OnServerAddPlayer, which gives the guest
        // the player whose identity is used below.
        NetworkServer.connections[guest.connectionId] = guest;
        NetworkManager.singleton.OnServerAddPlayer(guest);
        Run(4f);
        BattleZone zone = Floor("Tower1_Battle1").GetComponentInChildren<BattleZone>();
        Run(1f);

        avatar.transform.position = zone.transform.position;
        guest.identity.transform.position = zone.transform.position + Vector3.right;
        Run(3f);
        Assert.True(avatar.IsInBattle && guest.identity.GetComponent<PlayerAvatar>().IsInBattle);
        // Sums count over every spawn data of phase 0; for example, entries of 3 and 2 expect 5
        // enemies.
        Assert.Equal(zone.spawner.spawnPhases.phases[0].spawnDatas.Sum(d => d.count), Enemies().Length);
    }
}
