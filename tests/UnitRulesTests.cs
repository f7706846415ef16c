/*
 * Runs one set of units through the shared damage rules in a fixed sequence: faction filtering,
 * stat reduction, invulnerability, death and revive, and raised max HP. Every hit comes from Hit,
 * so the attacker's hostile layers decide who can be struck. The test calls
 * DamageInstance.Initialize before building any hit and Destroy once it is done.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules every unit's hits rest on: factions, reduction, invulnerability, death and revive.</summary>
public class UnitRulesTests : EngineTest
{
    /// <summary>
    /// Builds a bare unit for the given faction, adding a Mirror NetworkIdentity before the
    /// UnitAvatar; the asserts below expect such a unit to start at 100 HP.
    /// </summary>
    static UnitAvatar Unit(string faction)
    {
        GameObject unitObject = new GameObject(faction);
        unitObject.AddComponent<Mirror.NetworkIdentity>();
        UnitAvatar unit = unitObject.AddComponent<UnitAvatar>();
        unit.faction = faction;
        return unit;
    }

    /// <summary>
    /// Targets only the attacker's hostile faction layers, so whether a hit lands depends on the
    /// factions of both units.
    /// </summary>
    static DamageInstance Hit(UnitAvatar from, float damage) =>
        DamageInstance.GetDamage(from, "Test", Vector2.zero, from.GetHostileFactionLayers(), damage, EDamageType.Normal, EDamageFromType.DirectAttack);

    [Fact]
    public void HitsLandOnlyOnHostileTargetsAndKillAtZero()
    {
        DamageInstance.Initialize();
        UnitAvatar player = Unit("Player"), monster = Unit("Monster"), villager = Unit("Villager");

        // Player is not hostile to Villager, so the hit fails and hp stays at 100.
        Assert.Equal(EApplyDamageResult.Fail, villager.ApplyDamage(Hit(player, 10)));
        Assert.Equal(100f, villager.hp);

        // A reduction of 50 halves the hit: 30 damage takes the player from 100 to 85.
        player.AddCustomStat(ECustomStat.DamageReduction, 50);
        Assert.Equal(EApplyDamageResult.Success, player.ApplyDamage(Hit(monster, 30)));
        Assert.Equal(85f, player.hp);

        player.StartInvulnerable();
        Assert.Equal(EApplyDamageResult.Fail, player.ApplyDamage(Hit(monster, 30)));
        player.StopInvulnerable();

        bool died = false;
        player.OnDie += _ => died = true;
        player.ApplyDamage(Hit(monster, 1000));
        Assert.True(player.IsDead && died);
        Assert.Equal(0f, player.hp);
        // Once dead, the unit refuses any further hit.
        Assert.Equal(EApplyDamageResult.Fail, player.ApplyDamage(Hit(monster, 1)));

        // MaxHp is 100 here, so reviving at half brings hp to 50.
        player.Revive(player.MaxHp / 2);
        Assert.False(player.IsDead);
        Assert.Equal(50f, player.hp);

        // a stage's +20 % HP leaves no fraction for the blows to miss
        monster.AddMaxHpPercent(20);
        monster.ApplyDamage(Hit(player, 120));
        Assert.True(monster.IsDead);
        DamageInstance.Destroy();
    }
}
