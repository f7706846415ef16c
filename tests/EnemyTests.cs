/*
 * Spawns named enemy kinds near the profile 1 avatar after the lobby start and runs the engine
 * frame by frame to check their attacks: where warnings show and hits land, which units a blast or
 * a heal reaches, and how a killed or stunned enemy stops. Spawn places a database entity at an
 * offset from the avatar and registers it with the network server. AwaitWarning polls the UI for
 * the first spawned warning of a kind, and HitsStandingAt moves the avatar to a point and counts
 * one unit's damaging hits over a span of time.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>
/// Through the start's scene and the enemies' prefabs: the rules the ranged, support and
/// elite kinds rest on (a blast hurting by faction, shots landing where they warned, a laser
/// hurting through the avatar's hitbox, a healer healing only its allies, a summoner's withering
/// minions).
/// </summary>
public class EnemyTests : EngineTest
{
    readonly PlayerAvatar avatar;

    public EnemyTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
    }

    UnitAvatar Spawn(string kind, Vector3 offset)
    {
        // The unit is placed at the avatar's position plus the offset, and NetworkServer.Spawn
        // then registers its object.
        UnitAvatar unit = UnitDatabase.GetSpawnEntity(kind).Spawn(0, avatar.transform.position + offset, null);
        NetworkServer.Spawn(unit.gameObject);
        return unit;
    }


    /// <summary>Runs frames until a warning of that kind shows (at most ten seconds).</summary>
    static T AwaitWarning<T>() where T : UI_AOEWarning
    {
        // 600 frames at 1/60 s is ten seconds.
        for (int i = 0; i < 600; i++)
        {
            EngineLoop.RunFrame(Frame);
            // Only warnings that are spawned count, and the first one found is returned.
            T warning = UIManager.Instance.GetComponentsInChildren<T>().FirstOrDefault(w => w.IsSpawned);
            if (warning) return warning;
        }
        // Throwing an Xunit exception fails the test with the warning kind's name.
        throw new Xunit.Sdk.XunitException("no " + typeof(T).Name);
    }

    /// <summary>The hits that hurt the avatar, landed by unit over seconds once the avatar stands at position.</summary>
    int HitsStandingAt(UnitAvatar unit, Vector2 position, float seconds)
    {
        avatar.SetPosition(position, true);
        int hits = 0;
        // Counts only hits whose origin is that unit and whose damage is above zero.
        avatar.OnDamagedServerside += hit => hits += hit.origin == unit && hit.damage > 0 ? 1 : 0;
        Run(seconds);
        return hits;
    }

    [Fact]
    public void GrenadiersBombLandsWhereItAimedAndItsBlastHurtsTheAvatarButNotItsFellowMonster()
    {
        UnitAvatar grenadier = Spawn("Grenadier", new Vector3(5, 0));
        UnitAvatar fellow = Spawn("Scarecrow", new Vector3(0.5f, 0));
        float avatarHp = avatar.hp, fellowHp = fellow.hp;
        // Runs until the avatar loses hp, at most 900 frames or 15 seconds.
        for (int i = 0; i < 900 && avatar.hp == avatarHp; i++)
        {
            EngineLoop.RunFrame(Frame);
        }

        Assert.True(avatar.hp < avatarHp);
        // The Scarecrow stands half a unit from the avatar, inside the blast, and is expected
        // unhurt.
        Assert.Equal(fellowHp, fellow.hp);
        // Passing true includes inactive warnings, so a line warning that has already closed still
        // counts.
        Assert.Contains(UIManager.Instance.GetComponentsInChildren<UI_AOEWarning>(true), w => w is UI_AOEWarning_RangeAttackLine);
    }

    [Fact]
    public void CannonDemonsShellFallsUnderItsEllipseWarningAndHurtsWhoStandsThere()
    {
        UnitAvatar cannon = Spawn("CannonDemon", new Vector3(5, 0));
        UI_AOEWarning_Ellipse warning = AwaitWarning<UI_AOEWarning_Ellipse>();
        // Standing at the ellipse's centre for 1.2 s is expected to bring exactly one hit.
        Assert.Equal(1, HitsStandingAt(cannon, warning.transform.position, 1.2f));
    }

    [Fact]
    public void RabbitFanaticsCurseShotsFlyAlongTheirWarnedLines()
    {
        UnitAvatar fanatic = Spawn("RabbitFanatic", new Vector3(5, 0));
        UI_AOEWarning_RangeAttackLine line = AwaitWarning<UI_AOEWarning_RangeAttackLine>();
        // A point 2 units from the line's start along its direction; a line from (0, 0) to (5, 0)
        // gives (2, 0).
        Assert.Equal(1, HitsStandingAt(fanatic, line.from + (line.to - line.from).normalized * 2f, 1.2f));
    }

    [Fact]
    public void SpikeEyeChargesThroughTheAvatarAlongItsWarning()
    {
        UnitAvatar eye = Spawn("SpikeEye", new Vector3(4, 0));
        AwaitWarning<UI_AOEWarning_MeleeAttackLine>();
        Assert.Equal(1, HitsStandingAt(eye, avatar.transform.position, 3f));
        // The eye started 4 units to the right and is expected to end more than 4 units to the
        // left, having charged through the avatar.
        Assert.True(eye.transform.position.x < avatar.transform.position.x - 4);
    }

    [Fact]
    public void GargoyleSoldiersFlyingSmashRisesAndFallsOnTheAvatar()
    {
        Unit_GargoyleSoldier gargoyle = (Unit_GargoyleSoldier)Spawn("GargoyleSoldier", new Vector3(6, 0));
        Run(0.3f);
        // The smash is started directly rather than waiting for the unit to choose it.
        gargoyle.FlyingSmash();
        Assert.InRange(HitsStandingAt(gargoyle, avatar.transform.position, 3f), 1, 9);
        // flyPhase is expected back at 0 once the smash has landed.
        Assert.Equal(0, gargoyle.flyPhase);
        Assert.InRange(Vector2.Distance(gargoyle.transform.position, avatar.transform.position), 0f, 1f);
    }

    [Fact]
    public void GoatSkeletonLeapsOntoTheAvatarAndStompsIt()
    {
        Unit_GoatSkeleton goat = (Unit_GoatSkeleton)Spawn("GoatSkeleton", new Vector3(6, 0));
        Run(0.3f);
        goat.JumpAttack(avatar.transform.position);
        Assert.InRange(HitsStandingAt(goat, avatar.transform.position, 2f), 1, 9);
        Assert.InRange(Vector2.Distance(goat.stompAttackPoint.position, avatar.transform.position), 0f, 1f);
    }

    [Fact]
    public void GoatSkeletonsStrikeHitsTheAvatarStandingBelowIt()
    {
        // The goat starts 2.5 units above the avatar, so a strike aimed at the avatar points down,
        // at 270 degrees.
        Unit_GoatSkeleton goat = (Unit_GoatSkeleton)Spawn("GoatSkeleton", new Vector3(0, 2.5f));
        EngineLoop.RunFrame(Frame);
        goat.BasicAttack();
        // DeltaAngle takes the wrap into account, so 265 or 275 both land within the 10 degrees
        // allowed.
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(goat.attackAngle, 270)), 0f, 10f);
        Assert.Equal(1, HitsStandingAt(goat, avatar.transform.position, 1f));
    }

    [Fact]
    public void OinkTotemKilledDuringItsWarningFiresNoBullets()
    {
        UnitAvatar totem = Spawn("OinkTotem", new Vector3(3, 0));
        AwaitWarning<UI_AOEWarning_RangeAttackLine>();
        // 9999 damage kills the totem while its warning is showing.
        Strike(avatar, totem, 9999);
        int bullets = 0;
        for (int i = 0; i < 60; i++)
        {
            EngineLoop.RunFrame(Frame);
            // Every spawned network object is checked each frame for a Bullet owned by the totem,
            // and the count is summed over the 60 frames.
            bullets += NetworkServer.spawned.Values.Select(id => id.GetComponent<Bullet>()).Count(b => b && b.owner == totem);
        }
        Assert.Equal(0, bullets);
        Assert.Equal(0, HitsStandingAt(totem, avatar.transform.position, 1f));
    }

    [Fact]
    public void BabaMerchantsRotatingLaserHurtsTheAvatarThroughItsHitbox()
    {
        Unit_BabaMerchantHard baba = (Unit_BabaMerchantHard)Spawn("BabaMerchantHard", new Vector3(6, 0));
        int laserHits = 0;
        // Counts only hits from the baba that carry the id Laser.
        avatar.OnDamagedServerside += hit => laserHits += hit.origin == baba && hit.id == "Laser" ? 1 : 0;
        EngineLoop.RunFrame(Frame);
        baba.RotateLaser();
        Run(6f);
        Assert.InRange(laserHits, 1, 12);
    }

    [Fact]
    public void BoneDemonsHeavyShotHoldsTheAvatarOnlyForAMoment()
    {
        UnitAvatar demon = Spawn("BoneDemon", new Vector3(4, 0));
        int level = 0;
        // Keeps the stagger level of the demon's last hit, and the loop ends once it is no longer
        // zero.
        avatar.OnDamagedServerside += hit => level = hit.origin == demon ? hit.staggerLevel : level;
        for (int i = 0; i < 900 && level == 0; i++)
        {
            EngineLoop.RunFrame(Frame);
        }
        Strike(avatar, demon, 9999);

        // A level of 25 is expected, and with it the avatar is hit-stuck, but no longer after half
        // a second.
        Assert.Equal(25, level);
        Assert.True(avatar.hitStuck);
        Run(0.5f);
        Assert.False(avatar.hitStuck);
    }

    [Fact]
    public void DoctorHealsItsWoundedAllyButNotAVillagerBesideIt()
    {
        UnitAvatar ally = Spawn("Scarecrow", new Vector3(6, 0));
        // The villager is an NPC prefab instantiated directly, half a unit above the wounded ally.
        GameObject npc = Object.Instantiate(Resources.Load<GameObject>("NPC/Merchant_Duck"), avatar.transform.position + new Vector3(6, 0.5f), Quaternion.identity);
        NetworkServer.Spawn(npc);
        UnitAvatar villager = npc.GetComponent<UnitAvatar>();
        Spawn("Doctor", new Vector3(4, 0));
        ally.SetHp(ally.MaxHp / 2);
        // Both start at half hp, so any heal shows as hp above MaxHp / 2.
        villager.SetHp(villager.MaxHp / 2);
        Run(12f);

        Assert.True(ally.hp > ally.MaxHp / 2);
        // The villager's hp is expected unchanged after twelve seconds.
        Assert.Equal(villager.MaxHp / 2, villager.hp);
    }

    [Fact]
    public void MageDemonsBlinkAwayFromTheAvatarLandsInsideItsZone()
    {
        // held in a zone 3 units about the avatar, as its battle zone holds it: the blink lands in
        // the zone, in a corner rather than against the wall behind it
        Vector2 center = avatar.transform.position;
        Unit_MageDemon demon = Spawn("MageDemon", new Vector3(1, 0)).GetComponent<Unit_MageDemon>();
        // Keeps the demon inside the square from centre - (3, 3) to centre + (3, 3).
        demon.TopdownRigidbody.PreventPosition(1, center - new Vector2(3, 3), center + new Vector2(3, 3));
        bool blinked = false;
        // Runs until a blink has begun and then ended, at most 300 frames.
        for (int i = 0; i < 300 && !(blinked && !demon.IsBlinking); i++)
        {
            EngineLoop.RunFrame(Frame);
            blinked |= demon.IsBlinking;
        }

        Vector2 landed = demon.transform.position;
        Assert.True(blinked && !demon.IsBlinking);
        Assert.True(Mathf.Abs(landed.x - center.x) <= 3 && Mathf.Abs(landed.y - center.y) <= 3);
        // A corner of the square lies √18 ≈ 4.24 from the centre, while the nearest wall point is
        // 3 away, so a distance of 4 to 5 means a landing near a corner.
        Assert.InRange((landed - center).magnitude, 4f, 5f);
    }

    [Fact]
    public void PoisonDemonSummonsUpToThreeFollowersThatWither()
    {
        UnitAvatar demon = Spawn("PoisonDemon", new Vector3(5, 0));
        Run(20f);
        Assert.InRange(demon.FollowersCount, 1, 3);
        // One live follower led by the demon is picked; its hp is expected to fall within a
        // second, or it is expected dead.
        UnitAvatar minion = CombatManager.Instance.AllCreatures.First(u => u.Leader == demon && !u.IsDead);
        float hp = minion.hp;
        Run(1f);
        Assert.True(minion.hp < hp || minion.IsDead);
    }
}
