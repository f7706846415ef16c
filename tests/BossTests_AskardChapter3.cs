using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>Askard's third chapter on its boss floor the start builds, and its darkness lasers.</summary>
public partial class BossTests
{
    [Fact]
    public void AskardChapter3sDarknessLasersHurtAndItsDramaticDeathGivesTheRewards()
    {
        Unit_Askard_Chapter3 boss = (Unit_Askard_Chapter3)Arena("Askard_Chapter3_Boss").bossObject;
        UnitAI_Askard_Chapter3 ai = (UnitAI_Askard_Chapter3)spawner.bossAI;
        // Its two speeches make the intro longer than the others'.
        avatar.ReqSetPosition(spawner.transform.position + new Vector3(-3, 0), true);
        EngineLoop.RunFrames(900, Frame);
        Assert.True(ai.enabled);
        List<float> laserHits = new List<float>();
        avatar.OnDamagedServerside += damage => { if (damage.id == "DarknessLaser") laserHits.Add(damage.damage); };

        // The darkness comes once its timer has run between the other patterns; its lasers rise from the arena's edges at the avatar.
        for (int i = 0; i < 40 && laserHits.Count == 0; i++)
        {
            EngineLoop.RunFrames(60, Frame);
        }
        Assert.NotEmpty(laserHits);
        Assert.All(laserHits, hit => Assert.Equal(boss.darknessLaserDamage, hit));
        Assert.Equal(Unit_Askard.EAction.Darkness, boss.CurrentAction);

        // Out of the darkness, the blow is struck until it lands (a laser sweep leaves the boss invulnerable).
        avatar.Revive(100);
        for (int i = 0; i < 40 && !ai.IsDramaticDying; i++)
        {
            EngineLoop.RunFrames(30, Frame);
            Hit(boss, 99999);
        }
        Assert.True(ai.IsDramaticDying);
        Assert.Equal(1, boss.hp);
        EngineLoop.RunFrames(480, Frame);
        Assert.True(boss.isRuningDyingAnimation);
        Assert.Equal(Unit_Askard.EAction.None, boss.CurrentAction);
        AssertClearedWithReward("Boss_Askard_Chapter3");
    }

    [Fact]
    public void ADarknessLaserHurtsOnlyItsOwnersPlayerUnlessItIsForAllPlayers()
    {
        float hurt = 0f;
        avatar.OnDamagedServerside += damage => hurt += damage.damage;
        foreach (string laser in new[] { "Effects/AskardDarknessLaser", "Effects/AskardDarknessLaser_AllPlayer" })
        {
            AskardDarknessLaser instance = Object.Instantiate(Resources.Load<GameObject>(laser), avatar.transform.position + Vector3.down, Quaternion.identity).GetComponent<AskardDarknessLaser>();
            instance.Initialize(null, 5f, 0f, 0.4f);
            NetworkServer.Spawn(instance.gameObject);
            EngineLoop.RunFrames(150, Frame);
            Assert.True(instance == null);
        }
        // The owner's laser, spawned for no player, passes the avatar by; the all-player one strikes it five times as it fires.
        Assert.Equal(25f, hurt);
    }
}
